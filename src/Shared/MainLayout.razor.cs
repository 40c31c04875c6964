/*
 * Provides the application's page layout: a side nav menu, a top bar with LoginDisplay, the routed
 * page body, a footer and an activity offcanvas panel. On initialization, a signed-in user's
 * license, tenant id and user id are loaded, and navigation events are subscribed. The license is
 * cascaded to the nav menu and the body through WithLicense. After the first render and on every
 * location change, pages whose URI contains "dashboard/show" or "askAI" trigger a license check.
 * An invalid license forces a reload to /license or /subscription. Dispose removes the navigation
 * handler.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Options;
using Microsoft.JSInterop;
using Radzen.Blazor;
using Bridatec.Common.License;
using Bridatec.Resources.Pages;
using Bridatec.Data.Pocos;
using Bridatec.Resources;
using Bridatec.Services;
using Bridatec.Utils;
using System.Reflection;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Components.Routing;
using Bridatec.Utils.Identity;
using Bridatec.Common;
using Blazored.FluentValidation;

namespace Bridatec.Shared;

public class MainLayout : LayoutComponentBase, IDisposable
{
    /// <summary>
    /// Added as a bare attribute to each element and inside each markup string. Every node this
    /// layout emits therefore carries the same marker, including nodes written as raw HTML.
    /// </summary>
    private const string ScopeId = "b-888ltjn640";

    [Inject]
    private NavigationManager NavigationManager { get; set; } = default!;
    [Inject]
    private IBridatecLogger BridatecLogger { get; set; } = default!;
    [Inject]
    private ILicenseHandler LicenseHandler { get; set; } = default!;
    [Inject]
    private IUserService UserService { get; set; } = default!;
    [Inject]
    private IIdentityHandler IdentityHandler { get; set; } = default!;
    [Inject]
    private IOptions<AppSettings> options { get; set; } = default!;
    [Inject]
    private IStringLocalizer<Error> E { get; set; } = default!;
    [Inject]
    private IStringLocalizer<App> A { get; set; } = default!;
    [Inject]
    private IJSRuntime JSRuntime { get; set; } = default!;
    /// <summary>
    /// Stays null until OnInitializedAsync loads it for a signed-in user. WithLicense and
    /// ShowPurchase can therefore see null.
    /// </summary>
    public LicenseDefinition licenseInfo { get; set; } = default!;

    /// <summary>
    /// Filled only for signed-in users and passed to the error boundary on each render.
    /// </summary>
    private Guid? UserId { get; set; }
    private Guid? TenantId { get; set; } = default!;

    /// <summary>
    /// Assigned by reference capture when the boundary renders. It stays null until then.
    /// </summary>
    private BridatecErrorBoundary _errorBoundary = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var settings = options.Value;

        // Hosts Radzen's dialog, notification and tooltip services at the layout root.
        builder.OpenComponent<RadzenComponents>(0);
        builder.CloseComponent();

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "page-content");
        builder.AddAttribute(3, ScopeId);

        // The nav menu renders only for authorized users, wrapped so it receives the cascaded
        // license.
        builder.OpenComponent<AuthorizeView>(4);
        builder.AddComponentParameter(5, "Authorized",
            (RenderFragment<AuthenticationState>)(_ => WithLicense(RenderNavMenu)));
        builder.CloseComponent();

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "content-wrapper");
        builder.AddAttribute(8, ScopeId);

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "navbar navbar-expand-lg navbar-static shadow");
        builder.AddAttribute(11, ScopeId);
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "container-fluid");
        builder.AddAttribute(14, ScopeId);
        builder.AddMarkupContent(15,
            $"<div class=\"d-flex d-lg-none me-2\" {ScopeId}><button type=\"button\" class=\"navbar-toggler sidebar-mobile-main-toggle rounded-pill\" {ScopeId}><i class=\"ph ph-list\" {ScopeId}></i></button></div> " +
            $"<div class=\"navbar-collapse flex-lg-1 order-2 order-lg-1 collapse\" id=\"navbar_search\" {ScopeId}></div> ");
        builder.OpenComponent<LoginDisplay>(16);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "content-inner");
        builder.AddAttribute(19, ScopeId);

        // IsDebug returns false, so the body is always placed inside BridatecErrorBoundary with
        // the ErrorContent fallback.
        if (IsDebug())
        {
            builder.AddContent(20, WithLicense(Body));
        }
        else
        {
            builder.OpenComponent<BridatecErrorBoundary>(21);
            // Ids and logger are handed over on every render. Values loaded after the first render
            // reach the boundary on the next one.
            builder.AddComponentParameter(22, "UserId", UserId);
            builder.AddComponentParameter(23, "TenantId", TenantId);
            builder.AddComponentParameter(24, "Logger", BridatecLogger);
            builder.AddComponentParameter(25, "JSRuntime", JSRuntime);
            builder.AddComponentParameter(26, "ErrorContent",
                (RenderFragment<Exception>)(_ => new RenderFragment(RenderErrorContent)));
            builder.AddComponentParameter(27, "ChildContent", WithLicense(Body));
            // Keeps the instance so that OnParametersSet can call Recover on it.
            builder.AddComponentReferenceCapture(28, component => _errorBoundary = (BridatecErrorBoundary)component);
            builder.CloseComponent();
        }

        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "navbar navbar-sm navbar-footer border-top");
        builder.AddAttribute(31, ScopeId);
        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "container-fluid");
        builder.AddAttribute(34, ScopeId);

        builder.OpenElement(35, "span");
        builder.AddAttribute(36, ScopeId);
        builder.AddContent(37, "© ");
        // The year comes from the server's local clock at each render.
        builder.AddContent(38, DateTime.Now.Year);
        builder.AddContent(39, " Bridatec");
        builder.CloseElement();

        builder.OpenElement(40, "ul");
        builder.AddAttribute(41, "class", "nav");
        builder.AddAttribute(42, ScopeId);
        // The version is read from the entry assembly's name. The link is given a null href.
        builder.AddContent(43, FooterLink(null, "navbar-nav-link navbar-nav-link-icon rounded", false, "ph ph-file-text",
            $"v{Assembly.GetEntryAssembly()!.GetName().Version}"));
        builder.AddContent(44, FooterLink(settings.DocumentationUrl, "navbar-nav-link navbar-nav-link-icon rounded", true, "ph ph-file-text",
            A["Docs"].Value));
        // The purchase link is added only when ShowPurchase is true. Its href is LicensePortalUrl,
        // opened in a new tab.
        if (ShowPurchase())
        {
            builder.AddContent(45, FooterLink(options.Value.LicensePortalUrl,
                "navbar-nav-link navbar-nav-link-icon text-primary bg-primary bg-opacity-10 fw-semibold rounded", true, "ph ph-shopping-cart",
                A["Purchase"].Value));
        }
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Scroll-to-top button written as raw markup. Both closes that follow end the
        // content-wrapper and the page-content divs.
        builder.AddMarkupContent(46,
            $"<div class=\"btn-to-top\" {ScopeId}><button class=\"btn btn-secondary btn-icon rounded-pill\" type=\"button\" {ScopeId}><i class=\"ph ph-arrow-up\" {ScopeId}></i></button></div>");
        builder.CloseElement();
        builder.CloseElement();

        // The activity panel sits outside page-content as a sibling offcanvas targeted by the id
        // notifications.
        builder.AddContent(47, new RenderFragment(RenderActivityPanel));
    }

    /// <summary>
    /// Returns a fragment that cascades the current licenseInfo to the given content. Because
    /// licenseInfo is read when the fragment runs, each render cascades the latest loaded value,
    /// which can be null.
    /// </summary>
    private RenderFragment WithLicense(RenderFragment? content) => builder =>
    {
        builder.OpenComponent<CascadingValue<LicenseDefinition>>(0);
        builder.AddComponentParameter(1, "Value", licenseInfo);
        builder.AddComponentParameter(2, "ChildContent", content);
        builder.CloseComponent();
    };

    private static void RenderNavMenu(RenderTreeBuilder builder)
    {
        builder.OpenComponent<NavMenu>(0);
        builder.CloseComponent();
    }

    /// <summary>
    /// Fallback UI for the error boundary. It shows localized header and message texts and not the
    /// exception itself.
    /// </summary>
    private void RenderErrorContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "content mt-1");
        builder.AddAttribute(2, ScopeId);
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "alert alert-danger");
        builder.AddAttribute(5, "role", "alert");
        builder.AddAttribute(6, ScopeId);
        builder.OpenElement(7, "h4");
        builder.AddAttribute(8, "class", "alert-heading");
        builder.AddAttribute(9, ScopeId);
        builder.AddContent(10, E["Header"].Value);
        builder.CloseElement();
        builder.OpenElement(11, "p");
        builder.AddAttribute(12, ScopeId);
        builder.AddContent(13, E["Message"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Static fragment factory for one footer item. A null href or text is passed straight to the
    /// builder. target=_blank is added only when newTab is true.
    /// </summary>
    private static RenderFragment FooterLink(string? href, string linkClass, bool newTab, string icon, string? text) => builder =>
    {
        builder.OpenElement(0, "li");
        builder.AddAttribute(1, "class", "nav-item ms-md-1");
        builder.AddAttribute(2, ScopeId);
        builder.OpenElement(3, "a");
        builder.AddAttribute(4, "href", href);
        builder.AddAttribute(5, "class", linkClass);
        if (newTab)
            builder.AddAttribute(6, "target", "_blank");
        builder.AddAttribute(7, ScopeId);
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "d-flex align-items-center mx-md-1");
        builder.AddAttribute(10, ScopeId);
        builder.AddMarkupContent(11, $"<i class=\"{icon}\" {ScopeId}></i> ");
        builder.OpenElement(12, "span");
        builder.AddAttribute(13, "class", "d-none d-md-inline-block ms-2");
        builder.AddAttribute(14, ScopeId);
        builder.AddContent(15, text);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    };

    /// <summary>
    /// Purchase is offered only to tenant admins or owners on non-Truncate deployments, with a
    /// trial-style license. For example, EndDate set and Packages [Trial] gives true. Packages
    /// [Trial, X], or no EndDate, gives false.
    /// </summary>
    private bool ShowPurchase()
    {
        if (licenseInfo == null)
            return false;
        if (!IdentityHandler.IsHaveAFeature(Constants.IsTenantAdmin, true.ToString())
            && !IdentityHandler.IsHaveAFeature(Constants.IsTenantOwner, true.ToString()))
            return false;
        return !options.Value.Truncate
            && licenseInfo.EndDate.HasValue
            && licenseInfo.Packages.Count == 1
            && licenseInfo.Packages.Any(x => x.Code == "Trial");
    }

    /// <summary>
    /// Static panel content. It always shows the localized no-activity warning and no activity
    /// items.
    /// </summary>
    private void RenderActivityPanel(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "offcanvas offcanvas-end");
        builder.AddAttribute(2, "tabindex", "-1");
        builder.AddAttribute(3, "id", "notifications");
        builder.AddAttribute(4, "aria-modal", "true");
        builder.AddAttribute(5, "role", "dialog");
        builder.AddAttribute(6, ScopeId);

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "offcanvas-header py-0");
        builder.AddAttribute(9, ScopeId);
        builder.OpenElement(10, "h5");
        builder.AddAttribute(11, "class", "offcanvas-title py-3");
        builder.AddAttribute(12, ScopeId);
        builder.AddContent(13, A["Activity"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(14,
            $" <button type=\"button\" class=\"btn btn-light btn-sm btn-icon border-transparent rounded-pill\" data-bs-dismiss=\"offcanvas\" {ScopeId}><i class=\"ph ph-x\" {ScopeId}></i></button>");
        builder.CloseElement();

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "offcanvas-body p-0");
        builder.AddAttribute(17, ScopeId);
        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "bg-light fw-medium py-2 px-3");
        builder.AddAttribute(20, ScopeId);
        builder.AddContent(21, A["NoActivityFoundWarning"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Runs on each parameter set, such as a new Body after navigation, and asks the captured
    /// boundary to recover. Before the first render the reference is null and the call is skipped.
    /// </summary>
    protected override void OnParametersSet()
    {
        _errorBoundary?.Recover();
    }

    /// <summary>
    /// Only signed-in users get the navigation subscription, license and ids. For anyone else,
    /// licenseInfo, TenantId and UserId stay null.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        if (IdentityHandler.IsLoggedIn())
        {
            // Subscribed before the awaited license load, so a navigation during the load can run
            // the handler while licenseInfo is still null.
            NavigationManager.LocationChanged += LocationChanged;
            licenseInfo = await LicenseHandler.GetLicense();

            TenantId = IdentityHandler?.GetCurrentTenantId()!;
            UserId = IdentityHandler?.GetCurrentUserId()!;
        }
    }
    /// <summary>
    /// JS interop is allowed only after rendering, so the app and onboarding scripts start here
    /// once, for signed-in users.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            if (IdentityHandler.IsLoggedIn())
            {
                await JSRuntime.InvokeVoidAsync("BridatecApp.init");
                await JSRuntime.InvokeVoidAsync("Onboarding.init");
                // The license check runs only on URIs containing "dashboard/show" or "askAI".
                // Other pages return after the script start.
                if (!NavigationManager.Uri.Contains("dashboard/show") && !NavigationManager.Uri.Contains("askAI"))
                    return;
                var isValid = await LicenseHandler.CheckLicense(licenseInfo);
                // An invalid license redirects with a forced reload unless the URI already
                // contains "license" or "subscription". For example, /dashboard/show/5 with an
                // invalid license and Truncate false goes to /subscription.
                if (!isValid && !NavigationManager.Uri.Contains("license") && !NavigationManager.Uri.Contains("subscription"))
                {
                    if (options.Value.Truncate)
                    {
                        NavigationManager.NavigateTo("/license", true);
                    }
                    else
                    {
                        NavigationManager.NavigateTo("/subscription", true);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Constant false, which selects the error-boundary branch in BuildRenderTree.
    /// </summary>
    private bool IsDebug()
    {
        return false;
    }

    /// <summary>
    /// Repeats the post-render license check on each navigation, using the licenseInfo loaded at
    /// initialization rather than reloading it.
    /// </summary>
    private async void LocationChanged(object? sender, LocationChangedEventArgs e)
    {
        if (IdentityHandler.IsLoggedIn())
        {
            if (!NavigationManager.Uri.Contains("dashboard/show") && !NavigationManager.Uri.Contains("askAI"))
                return;
            var isValid = await LicenseHandler.CheckLicense(licenseInfo);
            if (!isValid && !NavigationManager.Uri.Contains("license") && !NavigationManager.Uri.Contains("subscription"))
            {
                if (options.Value.Truncate)
                {
                    NavigationManager.NavigateTo("/license", true);
                }
                else
                {
                    NavigationManager.NavigateTo("/subscription", true);
                }

            }
        }
    }

    /// <summary>
    /// Removes the handler. If it was never added because the user was not signed in, removing it
    /// has no effect.
    /// </summary>
    void IDisposable.Dispose()
    {
        NavigationManager.LocationChanged -= LocationChanged;
    }
}
