/*
 * Renders the top navigation bar's right-hand area, and its content depends on whether the user is
 * signed in. BuildRenderTree hands two fragments to AuthorizeView. For a signed-in user,
 * RenderUserMenu builds a list with a search toggle, an optional culture selector and an optional
 * dropdown. For anyone else, RenderLoginLink shows a localized login link. The dropdown's links
 * come from the AppSettings flags ShowUserMenu and Truncate and from the tenant-owner feature
 * check. RenderMenuItem writes every dropdown entry, and each call is wrapped in its own region.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using Microsoft.JSInterop;
using Bridatec.Common;
using Bridatec.Resources;
using Bridatec.Utils.Identity;

namespace Bridatec.Shared;

public class LoginDisplay : ComponentBase
{
    [Inject]
    private IIdentityHandler IdentityHandler { get; set; } = default!;
    [Inject]
    private IOptions<Data.Pocos.AppSettings> options { get; set; } = default!;
    [Inject]
    private IStringLocalizer<App> A { get; set; } = default!;
    [Inject]
    private IStringLocalizer<Resources.Shared.LoginDisplay> L { get; set; } = default!;
    [Inject]
    private IJSRuntime JSRuntime { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var settings = options.Value;

        // AuthorizeView picks which fragment to render from the current authentication state.
        // Settings are read once per render and captured by the Authorized lambda.
        builder.OpenComponent<AuthorizeView>(0);
        // The outer lambda receives the AuthenticationState. It returns a RenderFragment whose
        // builder parameter is named menu, which forwards the state and settings to
        // RenderUserMenu.
        builder.AddComponentParameter(1, "Authorized",
            (RenderFragment<AuthenticationState>)(context => menu => RenderUserMenu(menu, context, settings)));
        builder.AddComponentParameter(2, "NotAuthorized",
            (RenderFragment<AuthenticationState>)(_ => new RenderFragment(RenderLoginLink)));
        builder.CloseComponent();
    }

    private void RenderUserMenu(RenderTreeBuilder builder, AuthenticationState context, Data.Pocos.AppSettings settings)
    {
        builder.OpenElement(0, "ul");
        builder.AddAttribute(1, "class", "nav hstack gap-sm-1 flex-row justify-content-end order-1 order-lg-2");
        builder.AddMarkupContent(2, "<li class=\"nav-item d-lg-none\"><a href=\"#navbar_search\" class=\"navbar-nav-link navbar-nav-link-icon rounded-pill\" data-bs-toggle=\"collapse\"><i class=\"ph ph-magnifying-glass\"></i></a></li>");

        // The culture selector appears only when DefaultCulture has no value according to
        // Data.Extensions.HasValue.
        if (!Data.Extensions.HasValue(settings.DefaultCulture))
        {
            builder.OpenComponent<CultureSelector>(3);
            builder.CloseComponent();
        }

        // When ShowUserMenu is false, the list holds only the search toggle and possibly the
        // culture selector. There is no avatar, name, settings link or logout.
        if (settings.ShowUserMenu)
        {
            builder.OpenElement(4, "li");
            builder.AddAttribute(5, "class", "nav-item nav-item-dropdown-lg dropdown");

            builder.OpenElement(6, "a");
            builder.AddAttribute(7, "href", "#");
            builder.AddAttribute(8, "class", "navbar-nav-link align-items-center rounded-pill p-1");
            builder.AddAttribute(9, "data-bs-toggle", "dropdown");
            builder.AddMarkupContent(10, "<div class=\"status-indicator-container\"><img src=\"/images/users/user-dummy-img.jpg\" class=\"w-32px h-32px rounded-pill\" alt> <span class=\"status-indicator bg-success\"></span></div> ");
            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "class", "d-none d-lg-inline-block mx-lg-2");
            // The null-conditional keeps an identity-less principal from throwing here.
            builder.AddContent(13, context.User.Identity?.Name);
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(14, " ");
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "dropdown-menu dropdown-menu-end");

            // When Truncate is false, tenant owners get Settings on LicensePortalUrl in a new tab
            // plus Subscription, and everyone else gets the account manage page. When Truncate is
            // true, everyone gets the manage page, and only owners also get License.
            if (!settings.Truncate)
            {
                // The feature value is compared against true.ToString(), which is the string
                // "True".
                if (IdentityHandler.IsHaveAFeature(Constants.IsTenantOwner, true.ToString()))
                {
                    // Each region restarts sequence numbering. RenderMenuItem's fixed sequences 0
                    // to 5 then cannot collide with this method's numbers or with each other
                    // across calls.
                    builder.OpenRegion(17);
                    RenderMenuItem(builder, settings.LicensePortalUrl, "ph ph-gear", L["Settings"].Value, true);
                    builder.CloseRegion();

                    builder.OpenRegion(18);
                    RenderMenuItem(builder, "/subscription", "ph ph-lock-key-open", L["SubscriptionDetail"].Value, false);
                    builder.CloseRegion();
                }
                else
                {
                    builder.OpenRegion(19);
                    RenderMenuItem(builder, "/Identity/Account/Manage", "ph ph-gear", L["Settings"].Value, false);
                    builder.CloseRegion();
                }
            }
            else
            {
                builder.OpenRegion(20);
                RenderMenuItem(builder, "/Identity/Account/Manage", "ph ph-gear", L["Settings"].Value, false);
                builder.CloseRegion();

                if (IdentityHandler.IsHaveAFeature(Constants.IsTenantOwner, true.ToString()))
                {
                    builder.OpenRegion(21);
                    RenderMenuItem(builder, "/license", "ph ph-lock-key-open", L["LicenseDetail"].Value, false);
                    builder.CloseRegion();
                }
            }

            // The divider and Logout are added in every branch, so any user who sees the menu can
            // sign out.
            builder.AddMarkupContent(22, "<div class=\"dropdown-divider\"></div> ");

            builder.OpenRegion(23);
            RenderMenuItem(builder, "/Identity/Account/LogOut", "ph ph-sign-out", L["Logout"].Value, false);
            builder.CloseRegion();

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Writes one dropdown anchor with an icon and text. The target attribute is added only when
    /// newTab is true. Leaving sequence 3 out is fine because sequence numbers mark source
    /// positions, not a dense count.
    /// </summary>
    private static void RenderMenuItem(RenderTreeBuilder builder, string? href, string icon, string text, bool newTab)
    {
        builder.OpenElement(0, "a");
        builder.AddAttribute(1, "href", href);
        builder.AddAttribute(2, "class", "dropdown-item");
        if (newTab)
            builder.AddAttribute(3, "target", "_blank");
        builder.AddMarkupContent(4, $"<i class=\"{icon} me-2\"></i> ");
        builder.AddContent(5, text);
        builder.CloseElement();
    }

    /// <summary>
    /// Shown to users who are not authorized. It renders a single link to the login page, with text
    /// from the App localizer.
    /// </summary>
    private void RenderLoginLink(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "navbar-nav flex-row order-md-last");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "nav-item");
        builder.OpenElement(4, "a");
        builder.AddAttribute(5, "class", "nav-link d-flex lh-1 text-reset");
        builder.AddAttribute(6, "href", "/Identity/Account/Login/");
        builder.AddContent(7, A["Login"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
