/*
 * Sets up the app's root render tree. Authentication state is cascaded to everything below it, and
 * a router matches the current URL against routable components in this assembly. A matched route
 * renders through an authorization-aware view that uses MainLayout by default. A user who fails a
 * page's authorization gets the login redirect component instead of the page. An unmatched URL
 * shows a localized not-found title and message, also inside MainLayout.
 */
using System.Reflection;
using System.Text.Json;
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
using Microsoft.Extensions.Options;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using Bridatec.Data.Pocos;
using Bridatec.Pages.Components;
using Bridatec.Shared;
using Radzen;
using Radzen.Blazor;
using Bridatec.Common;
using Microsoft.Extensions.Localization;

namespace Bridatec;

public class App : ComponentBase
{

    /// <summary>
    /// Localizer for app-wide strings; only the two not-found keys are read here, and a key missing
    /// from the resources renders as the key name itself.
    /// </summary>
    [Inject]
    private IStringLocalizer<Resources.App> A { get; set; }

    [Inject]
    private IJSRuntime JSRuntime { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Cascading the authentication state must be the outermost step so AuthorizeRouteView and
        // every page below it can read the current user.
        builder.OpenComponent<CascadingAuthenticationState>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(routerBuilder =>
        {
            // Sequence numbers are fixed per call site so the renderer can match frames between
            // renders; they must stay literal constants and not be computed at run time.
            routerBuilder.OpenComponent<Router>(2);
            // Routes are discovered only in the assembly that holds App.
            routerBuilder.AddComponentParameter(3, "AppAssembly", typeof(App).Assembly);
            routerBuilder.AddAttribute(4, "Found", (RenderFragment<RouteData>)(routeData => foundBuilder =>
            {
                foundBuilder.OpenComponent<AuthorizeRouteView>(5);
                foundBuilder.AddComponentParameter(6, "RouteData", routeData);
                foundBuilder.AddComponentParameter(7, "DefaultLayout", typeof(MainLayout));
                // This content replaces the page for users who fail its authorization rules; it
                // ignores the authentication state it is given and always redirects.
                foundBuilder.AddAttribute(8, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => notAuthorizedBuilder =>
                {
                    notAuthorizedBuilder.OpenComponent<RedirectToLogin>(9);
                    notAuthorizedBuilder.CloseComponent();
                }));
                foundBuilder.CloseComponent();
            }));
            routerBuilder.AddAttribute(10, "NotFound", (RenderFragment)(notFoundBuilder =>
            {
                notFoundBuilder.OpenComponent<PageTitle>(11);
                notFoundBuilder.AddAttribute(12, "ChildContent", (RenderFragment)(titleBuilder =>
                {
                    titleBuilder.AddContent(13, A["404NotFoundTitle"].Value);
                }));
                notFoundBuilder.CloseComponent();
                notFoundBuilder.AddMarkupContent(14, "\r\n            ");
                notFoundBuilder.OpenComponent<LayoutView>(15);
                notFoundBuilder.AddComponentParameter(16, "Layout", typeof(MainLayout));
                notFoundBuilder.AddAttribute(17, "ChildContent", (RenderFragment)(layoutBuilder =>
                {
                    layoutBuilder.OpenElement(18, "div");
                    layoutBuilder.AddAttribute(19, "class", "content mt-1");
                    layoutBuilder.OpenElement(20, "p");
                    layoutBuilder.AddAttribute(21, "role", "alert");
                    layoutBuilder.AddContent(22, A["404NotFoundMessage"].Value);
                    layoutBuilder.CloseElement();
                    layoutBuilder.CloseElement();
                }));
                notFoundBuilder.CloseComponent();
            }));
            routerBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
