/*
 * Shows one page of a report's rows, fetched on the server. Load takes the page of dynamic rows,
 * the section, its parameters and the total count. ChangePage sets the section's NextPage, runs
 * the report again through DashboardService and passes the new page back into Load.
 */
using Bridatec.Data.ViewModels;
using Bridatec.Services;
using Bridatec.Utils.Components;
using Microsoft.AspNetCore.Components;
using System.Dynamic;

namespace Bridatec.Pages.Components.DynamicGridServerSide;

public partial class DynamicGridServerSide
{
    private List<ExpandoObject> _rows = new();
    private List<string> _columns = new();
    private DashboardSectionViewModel _section;
    private List<ReportParameterViewModel> _parameters;
    private long _totalItems;

    /// <summary>
    /// Example: 45 items at 20 per page give ceil(2.25) = 3 pages. With no section, or a page size
    /// of zero or less, the count falls back to 1.
    /// </summary>
    private long PageCount => _section == null || _section.ItemsPerPage <= 0 ? 1 : (long)Math.Ceiling(_totalItems / (double)_section.ItemsPerPage);

    public Task Load(List<ExpandoObject> data, Guid? reportSectionId, DashboardSectionViewModel reportSection, List<ReportParameterViewModel> parameters, long totalItems = 0)
    {
        _rows = data ?? new();
        // Column names come only from the first row's keys, so keys found only in later rows get
        // no column, and empty data gives no columns.
        _columns = _rows.Count > 0 ? ((IDictionary<string, object>)_rows[0]).Keys.ToList() : new();
        _section = reportSection;
        _parameters = parameters;
        _totalItems = totalItems;
        return InvokeAsync(StateHasChanged);
    }

    private async Task ChangePage(long page)
    {
        // NextPage is written on the shared section object, so it stays changed even when the
        // request below fails.
        _section.NextPage = page;
        var result = await DashboardService.GenerateReportDapper(_section, _parameters);
        if (result.Status != Bridatec.Common.ServiceResult.ServiceResultStatusEnum.Success)
        {
            ToastService.ShowError(result.Message);
            return;
        }
        await Load(result.Result.Items, _section.Id, _section, _parameters, result.Result.TotalItems);
    }
}
