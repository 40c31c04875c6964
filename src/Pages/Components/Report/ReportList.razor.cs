/*
 * Lists the reports of one category and lets the user follow, copy and delete them. The list is
 * fetched again whenever the parameters change. Each action calls ReportService and shows a toast
 * when it fails. Follow and Delete update the local list directly, while Copy reloads the list so
 * the new report appears. ViewUrl and EditUrl pick the screen from the report's DataServeType.
 */
using Bridatec.Common;
using Bridatec.Common.ServiceResult;
using Bridatec.Data.ViewModels;
using Bridatec.Data.ViewModels.Filter;
using Bridatec.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using static Bridatec.Data.Enums.Enums;

namespace Bridatec.Pages.Components.Report;

public partial class ReportList
{
    /// <summary>A report type's id, Constants.FavoritesGuid for the followed reports, or null for all.</summary>
    [Parameter] public Guid? CategoryId { get; set; }

    private List<ReportViewModel> _reports;

    protected override async Task OnParametersSetAsync()
    {
        // CategoryId is passed straight into the filter's DataServeTypeCodeId, including the
        // favorites Guid.
        _reports = await ReportService.GetList(new ReportFilterViewModal { DataServeTypeCodeId = CategoryId });
    }

    /// <summary>Dashboard and e-mail reports open in the dashboard screen, AI reports in the chat.</summary>
    public static string ViewUrl(ReportViewModel report)
        => report.DataServeTypeCodeId == DataServeType.AI.Id ? $"/askAI/{report.Id}" : $"/dashboard/show/{report.Id}";

    /// <summary>
    /// AI reports open in the report designer and e-mail reports in the e-mail designer. Any other
    /// type opens in the dashboard screen, the same place as viewing.
    /// </summary>
    public static string EditUrl(ReportViewModel report)
        => report.DataServeTypeCodeId == DataServeType.AI.Id ? $"/reportdesigner/{report.Id}"
            : report.DataServeTypeCodeId == DataServeType.Email.Id ? $"/reportdesigneremail/{report.Id}"
            : $"/dashboard/show/{report.Id}";

    private async Task Follow(ReportViewModel report)
    {
        // Result holds the follow state after the call, and it is copied onto the report shown.
        var result = await ReportService.SetFollowingState(report.Id!.Value);
        if (result.Status != ServiceResultStatusEnum.Success)
        {
            ToastService.ShowError(result.Message);
            return;
        }
        report.IsInFollowList = result.Result;
        // On the favorites list an unfollowed report no longer belongs, so it is removed at once.
        if (!result.Result && CategoryId == Constants.FavoritesGuid)
            _reports.Remove(report);
    }

    private async Task Copy(ReportViewModel report)
    {
        // Browser prompt, prefilled with the localized CopyOf pattern filled with the report's
        // name. Cancel gives null, and a null or blank name stops here.
        var name = await JSRuntime.InvokeAsync<string>("prompt", A["NewName"].Value, string.Format(A["CopyOf"].Value, report.Name));
        if (string.IsNullOrWhiteSpace(name))
            return;
        var result = await ReportService.CopyReport(new CopyReportViewModel { ReportId = report.Id!.Value, Name = name });
        if (result.Status != ServiceResultStatusEnum.Success)
        {
            ToastService.ShowError(result.Message);
            return;
        }
        // Reloads through OnParametersSetAsync so the new copy shows up in the list.
        await OnParametersSetAsync();
    }

    private async Task Delete(ReportViewModel report)
    {
        // Browser confirm dialog; nothing is deleted unless the user accepts.
        if (!await JSRuntime.InvokeAsync<bool>("confirm", A["Confirm"].Value))
            return;
        var result = await ReportService.Delete(report.Id!.Value);
        if (result.Status != ServiceResultStatusEnum.Success)
        {
            ToastService.ShowError(result.Message);
            return;
        }
        // The report is removed locally only after the service reports success.
        _reports.Remove(report);
    }
}
