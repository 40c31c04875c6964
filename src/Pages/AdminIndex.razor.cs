/*
 * Runs the one-time setup of a tenant. On load it checks whether setup is done and fetches the
 * country list for the form only when it is not. Complete seeds sample connections and reports,
 * then finishes setup with the chosen country.
 */
using Bridatec.Data.ViewModels;
using Bridatec.Services;
using Microsoft.AspNetCore.Components;
using static Bridatec.Data.Enums.Enums;

namespace Bridatec.Pages;

public partial class AdminIndex
{
    private bool? _isSetup;
    private bool _working;
    private SetupViewModel _model = new();
    private List<CodeViewModel> _countries = new();

    protected override async Task OnInitializedAsync()
    {
        // _isSetup stays null until this answer returns, so it can tell a check still in progress
        // from a known state.
        _isSetup = await SetupService.IsSetup();
        if (_isSetup == false)
            _countries = await CodelistService.GetCodeListByCodeTypeId<CodeViewModel>(Country.CodeListType.CodelistTypeId);
    }

    private async Task Complete()
    {
        _working = true;
        // A tenant is set up once: the form is not offered again.
        if (!await SetupService.IsSetup())
        {
            await SetupService.SetupSampleConnections();
            await SetupService.SetupSampleReports();
            await SetupService.CompleteSetup(_model.CountryCodeId);
        }
        // Set even when the second check finds setup already done, so the form closes either way.
        _isSetup = true;
        _working = false;
    }
}
