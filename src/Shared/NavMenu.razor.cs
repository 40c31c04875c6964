using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using Bridatec.Data.Enums;
using Bridatec.Data.Pocos;
using Bridatec.Resources;
using Bridatec.Utils;
using Bridatec.Utils.Identity;
using Microsoft.JSInterop;
using Bridatec.Common.License;

using Constants = Bridatec.Common.Constants;
using Bridatec.Data.Repositories;


namespace Bridatec.Shared;

public class NavMenu : ComponentBase, IDisposable
{
    #region ==========================================[Setup / Code]
    [Inject]
    private IOptions<AppSettings> options { get; set; }
    [Inject]
    private ICultureHandler CultureHandler { get; set; }
    [Inject]
    private IStringLocalizer<App> A { get; set; }
    [Inject]
    private IStringLocalizer<Bridatec.Resources.Shared.NavMenu> L { get; set; }
    
    [Inject]
    private IIdentityHandler IdentityHandler { get; set; }
    
    [Inject]
    private NavigationManager nav { get; set; }

    [Inject]
    private IJSRuntime JSRuntime { get; set; }
    
    private string ActivePage { get; set; }
    
    #region ==========================[License]====================================
    [CascadingParameter]
    protected LicenseDefinition licenseInfo { get; set; }
    #endregion ==========================[License]====================================

    protected override async Task OnInitializedAsync()
    {
        nav.LocationChanged += LocationChanged;
        await SetActivePage(nav.Uri);
        base.OnInitialized();
    }

    private async void LocationChanged(object sender, LocationChangedEventArgs e)
    {
        await SetActivePage(e.Location);
        StateHasChanged();
    }

    private async Task SetActivePage(string location)
    {
        var url = location.Replace(nav.BaseUri, "");
        ActivePage = string.IsNullOrWhiteSpace(url)
            ? "/"
            : url.IndexOf("/") == -1 && url.IndexOf("?") == -1
                ? url
                : url.Substring(0, url.IndexOf(url.IndexOf("/") == -1 ? "?" : "/"));

        // with each reload of the sidebar auto expand it, except on the dashboard
        if (ActivePage != "dashboard")
        {
            await JSRuntime.InvokeVoidAsync("expandSidebar");
        }
            

    }

    private string SetActive(bool checkLocation, params string[] pages)
    {
        if (checkLocation)
        {
            foreach (var page in pages)
            {
                if (nav.Uri.Contains(page))
                {
                    return "active";
                }
            }
        }
        else
        {
            if (!pages.Contains(ActivePage))
            {
                return string.Empty;
            }

            return "active";
        }

        return string.Empty;
    }

    void IDisposable.Dispose()
    {
        nav.LocationChanged -= LocationChanged;
    }

    private bool IsDebug() {
#if DEBUG
        return true;
#else
        return false;
#endif
    }
    


    #endregion ==========================================[Setup / Code]

    #region ==========================================[Layout]
    private const string CssScope = "b-ecm9mey1bl";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var settings = options.Value;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "sidebar sidebar-main sidebar-dark sidebar-expand-lg");
        builder.AddAttribute(2, CssScope);
        builder.AddMarkupContent(3,
            "<div class=\"sidebar-section bg-black bg-opacity-10 border-bottom border-bottom-white border-opacity-10\" b-ecm9mey1bl>" +
            "<div class=\"sidebar-logo d-flex justify-content-center align-items-center\" b-ecm9mey1bl>" +
            "<a href=\"/\" class=\"d-inline-flex align-items-center py-1\" b-ecm9mey1bl>" +
            "<img src=\"images/bridatec-logo-icon.svg\" class=\"sidebar-logo-icon\" alt b-ecm9mey1bl>\r\n                " +
            "<img src=\"images/bridatec-logo-text-w.svg\" class=\"sidebar-resize-hide ms-3\" height=\"22\" alt b-ecm9mey1bl></a>\r\n            " +
            "<div class=\"sidebar-resize-hide ms-auto\" b-ecm9mey1bl>" +
            "<button type=\"button\" class=\"btn btn-flat-white btn-icon btn-sm rounded-pill border-transparent sidebar-control sidebar-main-resize d-none d-lg-inline-flex\" b-ecm9mey1bl><i class=\"ph ph-arrows-left-right\" b-ecm9mey1bl></i></button>\r\n                " +
            "<button type=\"button\" class=\"btn btn-flat-white btn-icon btn-sm rounded-pill border-transparent sidebar-mobile-main-toggle d-lg-none\" b-ecm9mey1bl><i class=\"ph ph-x\" b-ecm9mey1bl></i></button>" +
            "</div></div></div>\r\n    ");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "sidebar-content");
        builder.AddAttribute(6, CssScope);
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "sidebar-section");
        builder.AddAttribute(9, CssScope);
        builder.OpenElement(10, "ul");
        builder.AddAttribute(11, "class", "nav nav-sidebar");
        builder.AddAttribute(12, "data-nav-type", "accordion");
        builder.AddAttribute(13, CssScope);

        // home
        builder.OpenElement(14, "li");
        builder.AddAttribute(15, "class", "nav-item");
        builder.AddAttribute(16, CssScope);
        builder.OpenElement(17, "a");
        builder.AddAttribute(18, "href", "/" + settings.RootFolder);
        builder.AddAttribute(19, "class", "nav-link " + SetActive(false, "/"));
        builder.AddAttribute(20, CssScope);
        builder.AddMarkupContent(21, "<i class=\"ph ph-house me-2\" b-ecm9mey1bl></i>\r\n                        ");
        builder.OpenElement(22, "span");
        builder.AddAttribute(23, CssScope);
        builder.AddContent(24, L["Home"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(25, "\r\n                ");

        // favourites
        builder.OpenElement(26, "li");
        builder.AddAttribute(27, "class", "nav-item");
        builder.AddAttribute(28, CssScope);
        builder.OpenElement(29, "a");
        builder.AddAttribute(30, "href", "/rpt/" + Constants.FavoritesGuid.ToString());
        builder.AddAttribute(31, "class", "nav-link  " + SetActive(true, "favorites", Constants.FavoritesGuid.ToString()));
        builder.AddAttribute(32, CssScope);
        builder.AddMarkupContent(33, "<i class=\"ph ph-heart me-2\" b-ecm9mey1bl></i>\r\n                        ");
        builder.OpenElement(34, "span");
        builder.AddAttribute(35, CssScope);
        builder.AddContent(36, L["Favourites"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(37, "\r\n                ");

        // reports header
        builder.OpenElement(38, "li");
        builder.AddAttribute(39, "class", "nav-item-header");
        builder.AddAttribute(40, CssScope);
        builder.OpenElement(41, "div");
        builder.AddAttribute(42, "class", "text-uppercase fs-sm lh-sm opacity-50 sidebar-resize-hide");
        builder.AddAttribute(43, CssScope);
        builder.AddContent(44, L["Reports"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(45, "\r\n                    <i class=\"ph ph-dots-three sidebar-resize-show\" b-ecm9mey1bl></i>");
        builder.CloseElement();
        builder.AddMarkupContent(46, "\r\n                ");

        // dashboards
        builder.OpenElement(47, "li");
        builder.AddAttribute(48, "class", "nav-item");
        builder.AddAttribute(49, CssScope);
        builder.OpenElement(50, "a");
        builder.AddAttribute(51, "href", "/rpt/" + Enums.DataServeType.Dashboard.Id.ToString());
        builder.AddAttribute(52, "class", "nav-link " + SetActive(true, "dashboard", Enums.DataServeType.Dashboard.Id.ToString()));
        builder.AddAttribute(53, CssScope);
        builder.AddMarkupContent(54, "<i class=\"ph ph-gauge me-2\" b-ecm9mey1bl></i>\r\n                        ");
        builder.OpenElement(55, "span");
        builder.AddAttribute(56, CssScope);
        builder.AddContent(57, L["Dashboards"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(58, "\r\n                ");

        // chat with AI
        builder.OpenElement(59, "li");
        builder.AddAttribute(60, "class", "nav-item");
        builder.AddAttribute(61, CssScope);
        if (IdentityHandler.IsHaveAFeature(Constants.IsTenantAdmin, true.ToString()))
        {
            var aiId = Enums.DataServeType.AI.Id.ToString();
            builder.OpenElement(62, "a");
            builder.AddAttribute(63, "href", "/rpt/" + aiId);
            builder.AddAttribute(64, "class", "nav-link " + SetActive(true, aiId) + " " + SetActive(true, "reportdesignerai") + " " + SetActive(true, "chatWithAI"));
            builder.AddAttribute(65, CssScope);
            builder.AddMarkupContent(66, "<i class=\"ph ph-brain me-2\" b-ecm9mey1bl></i>\r\n                            ");
            builder.OpenElement(67, "span");
            builder.AddAttribute(68, CssScope);
            builder.AddContent(69, L["ChatWithAI"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(70, "a");
            builder.AddAttribute(71, "href", "/askAI");
            builder.AddAttribute(72, "class", "nav-link " + SetActive(true, "chatWithAI"));
            builder.AddAttribute(73, CssScope);
            builder.AddMarkupContent(74, "<i class=\"ph ph-brain me-2\" b-ecm9mey1bl></i>\r\n                            ");
            builder.OpenElement(75, "span");
            builder.AddAttribute(76, CssScope);
            builder.AddContent(77, L["ChatWithAI"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        // scheduled
        if (settings.DaysToStoreShare > 0)
        {
            var emailId = Enums.DataServeType.Email.Id.ToString();
            builder.OpenElement(78, "li");
            builder.AddAttribute(79, "class", "nav-item");
            builder.AddAttribute(80, CssScope);
            builder.OpenElement(81, "a");
            builder.AddAttribute(82, "href", "/rpt/" + emailId);
            builder.AddAttribute(83, "class", "nav-link " + SetActive(true, emailId));
            builder.AddAttribute(84, CssScope);
            builder.AddMarkupContent(85, "<i class=\"ph ph-calendar-check me-2\" b-ecm9mey1bl></i>\r\n                            ");
            builder.OpenElement(86, "span");
            builder.AddAttribute(87, CssScope);
            builder.AddContent(88, L["Scheduled"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // administration
        builder.OpenComponent<AuthorizeView>(89);
        builder.AddComponentParameter(90, "Policy", "AdminOnly");
        builder.AddAttribute(91, "Authorized", (RenderFragment<AuthenticationState>)(context => admin =>
        {
            admin.OpenElement(92, "li");
            admin.AddAttribute(93, "class", "nav-item-header");
            admin.AddAttribute(94, CssScope);
            admin.OpenElement(95, "div");
            admin.AddAttribute(96, "class", "text-uppercase fs-sm lh-sm opacity-50 sidebar-resize-hide");
            admin.AddAttribute(97, CssScope);
            admin.AddContent(98, L["Administration"].Value);
            admin.CloseElement();
            admin.AddMarkupContent(99, "\r\n                            <i class=\"ph ph-dots-three sidebar-resize-show\" b-ecm9mey1bl></i>");
            admin.CloseElement();
            admin.AddMarkupContent(100, "\r\n                        ");

            admin.OpenElement(101, "li");
            admin.AddAttribute(102, "class", "nav-item");
            admin.AddAttribute(103, CssScope);
            admin.OpenElement(104, "a");
            admin.AddAttribute(105, "href", "/settings/connections");
            admin.AddAttribute(106, "class", "nav-link " + SetActive(false, "settings"));
            admin.AddAttribute(107, CssScope);
            admin.AddMarkupContent(108, "<i class=\"ph ph-gear me-2\" b-ecm9mey1bl></i>\r\n                                ");
            admin.OpenElement(109, "span");
            admin.AddAttribute(110, CssScope);
            admin.AddContent(111, L["Settings"].Value);
            admin.CloseElement();
            admin.CloseElement();
            admin.CloseElement();
            admin.AddMarkupContent(112, "\r\n                        ");

            admin.OpenElement(113, "li");
            admin.AddAttribute(114, "class", "nav-item");
            admin.AddAttribute(115, CssScope);
            admin.OpenElement(116, "a");
            admin.AddAttribute(117, "href", "/users");
            admin.AddAttribute(118, "class", "nav-link  " + SetActive(false, "users"));
            admin.AddAttribute(119, CssScope);
            admin.AddMarkupContent(120, "<i class=\"ph ph-user-gear me-2\" b-ecm9mey1bl></i>\r\n                                ");
            admin.OpenElement(121, "span");
            admin.AddAttribute(122, CssScope);
            admin.AddContent(123, L["Users"].Value);
            admin.CloseElement();
            admin.CloseElement();
            admin.CloseElement();
        }));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // license notices
        if (licenseInfo != null
            && (IdentityHandler.IsHaveAFeature(Constants.IsTenantAdmin, true.ToString())
                || IdentityHandler.IsHaveAFeature(Constants.IsTenantOwner, true.ToString()))
            && !settings.Truncate
            && licenseInfo.EndDate.HasValue)
        {
            var endDate = licenseInfo.EndDate.Value;
            var singlePackage = licenseInfo.Packages.Count == 1;

            if (singlePackage && licenseInfo.Packages.Any(x => x.Code == "Trial"))
            {
                builder.AddContent(124, (MarkupString)string.Format(A["TrialPurchaseMessage"].Value, endDate.ToString(CultureHandler.ShortDatePattern), settings.LicensePortalUrl));
            }
            else if (singlePackage && licenseInfo.Packages.Any(x => x.Code == "Freemium"))
            {
                builder.AddContent(125, (MarkupString)string.Format(A["FreemiumPurchaseMessage"].Value, settings.LicensePortalUrl));
            }
            else if (IsDebug())
            {
                if (endDate.Subtract(DateTime.Now).Minutes <= 5)
                {
                    if (endDate.Subtract(DateTime.Now).Minutes < 0)
                    {
                        builder.AddContent(126, (MarkupString)string.Format(A["SubscriptionEndedPurchaseMessage"].Value, settings.LicensePortalUrl));
                    }
                    else
                    {
                        builder.AddContent(127, (MarkupString)string.Format(A["SubscriptionEndingPurchaseDebugMessage"].Value, endDate.Subtract(DateTime.Now).Minutes, settings.LicensePortalUrl));
                    }
                }
            }
            else
            {
                if (endDate.Date.Subtract(DateTime.UtcNow.Date).Days <= 5)
                {
                    if (endDate.Date.Subtract(DateTime.UtcNow.Date).Days < 0)
                    {
                        builder.AddContent(128, (MarkupString)string.Format(A["SubscriptionEndedPurchaseMessage"].Value, settings.LicensePortalUrl));
                    }
                    else
                    {
                        builder.AddContent(129, (MarkupString)string.Format(A["SubscriptionEndingPurchaseMessage"].Value, endDate.Date.Subtract(DateTime.UtcNow.Date).Days, settings.LicensePortalUrl));
                    }
                }
            }
        }

        builder.CloseElement();
    }
    #endregion ==========================================[Layout]
}
