/*
 * Fetches the license from LicenseHandler on initialization and sets _loaded once the call
 * returns, whatever it returned.
 */
using Bridatec.Common.License;
using Microsoft.AspNetCore.Components;

namespace Bridatec.Pages;

public partial class License
{
    private LicenseDefinition _license;
    private bool _loaded;

    protected override async Task OnInitializedAsync()
    {
        _license = await LicenseHandler.GetLicense();
        _loaded = true;
    }
}
