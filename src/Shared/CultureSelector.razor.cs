/*
 * Renders the language dropdown in the nav bar and switches culture through a full page load. The
 * label shows TR when the culture read at creation equals Constants.Culture_TR, and EN otherwise.
 * Each menu item calls ChangeCulture. ChangeCulture navigates to the culture controller with the
 * chosen culture and the current path and query, so the server can set the cookie and redirect
 * back.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Bridatec.Common;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components.Authorization;
using System.Dynamic;
using System.Security.Policy;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Bridatec.Shared;

public class CultureSelector : ComponentBase
{
    [Inject]
    private NavigationManager NavigationManager { get; set; }

    [Inject]
    private IJSRuntime JSRuntime { get; set; }

    /// <summary>
    /// Read once when the instance is created, so it reflects the culture of the request that
    /// rendered the page; the forced reload in ChangeCulture builds a new instance.
    /// </summary>
    string CurrentCulture = CultureInfo.CurrentCulture.Name;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "li");
        builder.AddAttribute(1, "class", "nav-item dropdown");
        builder.OpenElement(2, "a");
        builder.AddAttribute(3, "href", "#");
        builder.AddAttribute(4, "class", "navbar-nav-link align-items-center rounded-pill p-1");
        builder.AddAttribute(5, "data-bs-toggle", "dropdown");
        // Every culture other than Constants.Culture_TR shows EN.
        if (CurrentCulture == Constants.Culture_TR)
        {
            builder.AddMarkupContent(6, "<i class=\"text-muted fs-24 align-middle me-1\">TR</i>");
        }
        else
        {
            builder.AddMarkupContent(7, "<i class=\"text-muted fs-24 align-middle me-1\">EN</i>");
        }
        builder.CloseElement();
        builder.AddMarkupContent(8, "\r\n\r\n    ");
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "dropdown-menu dropdown-menu-end");
        builder.OpenElement(11, "a");
        builder.AddAttribute(12, "href", "#");
        builder.AddAttribute(13, "class", "dropdown-item");
        // English passes 1 and Türkçe passes 0; ChangeCulture treats any value other than 0 as
        // en-US.
        builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeCulture(1)));
        builder.AddMarkupContent(15, "<i class=\"mdi text-muted fs-24 align-middle me-1\"></i> English\r\n        ");
        builder.CloseElement();
        builder.AddMarkupContent(16, "\r\n        ");
        builder.OpenElement(17, "a");
        builder.AddAttribute(18, "href", "#");
        builder.AddAttribute(19, "class", "dropdown-item");
        builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeCulture(0)));
        builder.AddMarkupContent(21, "<i class=\"mdi text-muted fs-24 align-middle me-1\"></i> Türkçe\r\n        ");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void ChangeCulture(int lang)
    {

        Uri uri = new Uri(NavigationManager.Uri);
        var currentPageUri = uri.GetComponents(UriComponents.PathAndQuery, UriFormat.UriEscaped);

        string query = string.Empty;

        if (lang == 0)
        {
            // The path is escaped again as a query value, so /licenses?id=5 travels as
            // %2Flicenses%3Fid%3D5 and its own ? and & are not read as parameters of this query.
            query = "?culture=" + Uri.EscapeDataString(Constants.Culture_TR) + "&redirectUrl=" + Uri.EscapeDataString(currentPageUri);
        }
        else
        {
            query = "?culture=" + Uri.EscapeDataString("en-US") + "&redirectUrl=" + Uri.EscapeDataString(currentPageUri);
        }

        // forceLoad set to true makes the browser send a real HTTP request, which the controller
        // needs to set the cookie that the next request's culture is read from.
        NavigationManager.NavigateTo("/Culture/SetCulture" + query, true);
    }
}
