using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
using Microsoft.JSInterop;
using Bridatec.Common;
using Bridatec.Data.Pocos;
using Bridatec.Pages.Components;
using Bridatec.Utils;
using Bridatec.Common.License;
using Bridatec.Pages.Widgets;
using Microsoft.Extensions.Localization;
using Bridatec.Services;
using Radzen.Blazor;

namespace Bridatec.Shared;

public class EmptyLayout : LayoutComponentBase, IDisposable
{
    public LicenseDefinition licenseInfo { get; set; }

    private BridatecErrorBoundary _errorBoundary;
    private bool _licenseValid = false;

    [Inject]
    private NavigationManager NavigationManager { get; set; }

    [Inject]
    private IBridatecLogger BridatecLogger { get; set; }

    [Inject]
    private ILicenseHandler LicenseHandler { get; set; }

    [Inject]
    private IOptions<AppSettings> options { get; set; }

    [Inject]
    private IStringLocalizer<Resources.Pages.Error> E { get; set; }

    [Inject]
    private IStringLocalizer<Resources.App> A { get; set; }

    [Inject]
    private IJSRuntime JSRuntime { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenTooltip>(0);
        builder.CloseComponent();
        builder.AddMarkupContent(1, "\r\n");
        builder.OpenComponent<RadzenDialog>(2);
        builder.CloseComponent();
        // Toasts of the widget pages need their own host: this layout has no RadzenComponents.
        builder.OpenComponent<RadzenNotification>(100);
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n");
        builder.AddMarkupContent(4, "<style>\r\n    body, html { overflow: auto !important; }\r\n</style>\r\n");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "page-content");
        builder.AddAttribute(7, "style", "overflow-y:auto !important");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "content-wrapper");
        if (IsDebug())
        {
            builder.OpenComponent<CascadingValue<LicenseDefinition>>(10);
            builder.AddComponentParameter(11, "Value", licenseInfo);
            builder.AddComponentParameter(12, "ChildContent", (RenderFragment)(contentBuilder =>
            {
                if (_licenseValid)
                {
                    contentBuilder.AddContent(13, Body);
                    return;
                }
                contentBuilder.OpenComponent<UnauthorizedWidget>(14);
                contentBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<BridatecErrorBoundary>(15);
            builder.AddComponentParameter(16, "Logger", BridatecLogger);
            builder.AddComponentParameter(17, "JSRuntime", JSRuntime);
            builder.AddAttribute(18, "ErrorContent", (RenderFragment<Exception>)(context => errorBuilder =>
            {
                errorBuilder.OpenElement(19, "div");
                errorBuilder.AddAttribute(20, "class", "content mt-1");
                errorBuilder.OpenElement(21, "div");
                errorBuilder.AddAttribute(22, "class", "alert alert-danger");
                errorBuilder.AddAttribute(23, "role", "alert");
                errorBuilder.OpenElement(24, "h4");
                errorBuilder.AddAttribute(25, "class", "alert-heading");
                errorBuilder.AddContent(26, E["Header"].Value);
                errorBuilder.CloseElement();
                errorBuilder.AddMarkupContent(27, "\r\n                            ");
                errorBuilder.OpenElement(28, "p");
                errorBuilder.AddContent(29, E["Message"].Value);
                errorBuilder.CloseElement();
                errorBuilder.CloseElement();
                errorBuilder.CloseElement();
            }));
            builder.AddAttribute(30, "ChildContent", (RenderFragment)(childBuilder =>
            {
                childBuilder.OpenComponent<CascadingValue<LicenseDefinition>>(31);
                childBuilder.AddComponentParameter(32, "Value", licenseInfo);
                childBuilder.AddComponentParameter(33, "ChildContent", (RenderFragment)(contentBuilder =>
                {
                    if (_licenseValid)
                    {
                        contentBuilder.AddContent(34, Body);
                        return;
                    }
                    contentBuilder.OpenComponent<UnauthorizedWidget>(35);
                    contentBuilder.CloseComponent();
                }));
                childBuilder.CloseComponent();
            }));
            builder.AddComponentReferenceCapture(36, value => _errorBoundary = (BridatecErrorBoundary)value);
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        _errorBoundary?.Recover();
    }

    protected async override Task OnInitializedAsync()
    {
        NavigationManager.LocationChanged += LocationChanged;
        licenseInfo = await LicenseHandler.GetLicense();
    }

    protected async override Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            _licenseValid = await LicenseHandler.CheckLicense(licenseInfo);
            StateHasChanged();
        }
    }

    private bool IsDebug()
    {
#if DEBUG
        return false;
#else
        return false;
#endif
    }

    private async void LocationChanged(object sender, LocationChangedEventArgs e)
    {
        _licenseValid = await LicenseHandler.CheckLicense(licenseInfo);
        await InvokeAsync(StateHasChanged);
    }

    void IDisposable.Dispose()
    {
        NavigationManager.LocationChanged -= LocationChanged;
    }
}
