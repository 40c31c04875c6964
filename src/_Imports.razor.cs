/*
 * Lists the namespaces shared across the app's components and declares a class with an empty
 * Execute method and a JS runtime property marked for injection.
 */
using System.Security.Claims;
using Blazored.FluentValidation;
using FluentValidation;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using AutoMapper;
using Bridatec.Data.Pocos;
using Bridatec.Shared;
using Radzen;
using Radzen.Blazor;
using BlazorMonaco.Editor;
using Microsoft.Extensions.Options;
using Bridatec.Common;
using System.Text.Json;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Bridatec.Utils;
using Syncfusion.Blazor.Grids;
using Syncfusion.Blazor.Navigations;
using Syncfusion.Blazor.Data;
using System.Net.Http;
using Syncfusion.Blazor.Charts;
using MimeKit;
using MailKit.Net.Smtp;

namespace Bridatec;

public class _Imports
{
    /// <summary>
    /// Does nothing when called; it reads and changes no state.
    /// </summary>
    protected void Execute()
    {
    }

    [Inject]
    private IJSRuntime JSRuntime { get; set; }
    
}
