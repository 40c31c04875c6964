/*
 * Code-behind for a Blazor page that shows a dashboard report and, for tenant admins, lets them
 * design it. Initialisation loads an existing report or starts a new one in edit mode, and for
 * admins it also loads the connection and code lists that new sections and parameters draw from.
 * The selected section and the Monaco SQL editor share one query: SyncEditor copies the editor
 * text back before any switch, run or save. Generate runs each section's query with the report
 * parameters and loads the rows into whichever grid or pivot the section holds. Save validates the
 * report, every section and every parameter before storing, then reloads the page.
 */
using System;
using BlazorMonaco.Editor;
using Bridatec.Common.ServiceResult;
using Bridatec.Data.ViewModels;
using Bridatec.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Radzen;
using Syncfusion.Blazor.Data;
using Blazored.FluentValidation;
using static Bridatec.Data.Enums.Enums;
namespace Bridatec.Pages.Components.Report;

public partial class DashboardView
{
    #region Fields

    /// <summary>
    /// True while Generate runs the sections and while Save waits for the service.
    /// </summary>
    private bool _isLoading = false;
    /// <summary>
    /// Set once the first Generate finishes; nothing here resets it.
    /// </summary>
    private bool _isReportGenerated = false;

    private const string _selectedCss = "dashboard-designer-card-selected";
    private const string _errorCss = "border border-width-2 border-danger";  

    #region Validators

    private FluentValidationValidator _validatorReport;
    private FluentValidationValidator _validatorSection;
    private FluentValidationValidator _validatorParameter;

    #endregion


    #region Models

    /// <summary>
    /// SyncEditor reads the editor only while this is true; SelectSection clears it so the previous
    /// section's text is never copied into the newly selected one.
    /// </summary>
    private bool _isEditorLoaded = false;
    private bool _isEditorExpanded = false;
    /// <summary>
    /// Editor whose current text SyncEditor writes into the selected section's Query.
    /// </summary>
    private BlazorMonaco.Editor.StandaloneCodeEditor _monacoEditor;

    /// <summary>
    /// Component type picked for the next AddSection; cleared once the section is added.
    /// </summary>
    private Guid? _newSectionElementTypeId;
    /// <summary>
    /// Parameter type picked for the next AddParameter; cleared once the parameter is added.
    /// </summary>
    private Guid? _newParameterTypeId;

    #endregion

    #endregion

    /// <summary>
    /// Null means a new dashboard, which only a tenant admin may open.
    /// </summary>
    [Parameter] public Guid? ReportId { get; set; }
    [Inject] private IQueryService QueryService { get; set; }

    private ReportViewModel _report;
    /// <summary>
    /// True for a new report; while it is true, Generate does not record a last execution.
    /// </summary>
    private bool _editMode;
    private bool _isAdmin;
    private EditContext _reportContext;
    private EditContext _sectionContext;
    /// <summary>
    /// Target of SyncEditor and the source of the editor's starting text.
    /// </summary>
    private DashboardSectionViewModel _selectedSection;
    private ShareWithEmail _share;
    /// <summary>
    /// Filled only for admins; its first entry becomes the default connection of new sections and
    /// parameters, or null when the list is empty.
    /// </summary>
    private List<ConnectionViewModel> _connections = new();
    private List<CodeViewModel> _componentTypes = new();
    private List<CodeViewModel> _parameterTypes = new();
    private List<CodeViewModel> _dataTypes = new();

    private record ChartPoint(string Label, double Value);

    /// <summary>
    /// A failed load shows the service message and navigates home, skipping the rest. Without an
    /// id, non-admins are sent home and admins get an empty dashboard in edit mode.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _isAdmin = IdentityHandler.IsHaveAFeature(Bridatec.Common.Constants.IsTenantAdmin, true.ToString());
        if (ReportId.HasValue)
        {
            var result = await ReportService.GetReport(ReportId.Value, false);
            if (result.Status != ServiceResultStatusEnum.Success)
            {
                ToastService.ShowError(result.Message);
                NavigationManager.NavigateTo("/");
                return;
            }
            _report = result.Result;
        }
        else
        {
            if (!_isAdmin)
            {
                NavigationManager.NavigateTo("/");
                return;
            }
            _report = new ReportViewModel { DataServeTypeCodeId = DataServeType.Dashboard.Id };
            _editMode = true;
        }
        // Guarantees DashboardSections can be reached later even when the stored report has no
        // dashboard part.
        _report.DashboardReport ??= new DashboardReportViewModel();
        _reportContext = new EditContext(_report);

        // Non-admins keep empty lists, so AddSection and AddParameter find no type and return
        // without adding anything.
        if (_isAdmin)
        {
            _connections = await ConnectionService.GetList(ConnectionSourceType.Database.Id);
            _componentTypes = await CodelistService.GetCodeListByCodeTypeId<CodeViewModel>(ReportComponentType.CodeListType.CodelistTypeId);
            _parameterTypes = await CodelistService.GetCodeListByCodeTypeId<CodeViewModel>(ReportParameterType.CodeListType.CodelistTypeId);
            _dataTypes = await CodelistService.GetCodeListByCodeTypeId<CodeViewModel>(DataType.CodeListType.CodelistTypeId);
        }
    }

    /// <summary>
    /// True only for pie, donut and polar area sections; every other component type gives false.
    /// </summary>
    private static bool IsChart(DashboardSectionViewModel section)
        => section.ReportComponentTypeCodeId == ReportComponentType.PieChart.Id
           || section.ReportComponentTypeCodeId == ReportComponentType.DonutChart.Id
           || section.ReportComponentTypeCodeId == ReportComponentType.PolarAreaChart.Id;

    /// <summary>The chart's points: the label column against the value column, by default the first two.</summary>
    private static List<ChartPoint> ChartData(DashboardSectionViewModel section)
    {
        // Column names come from the first row, so Result must hold at least one row. With keys
        // Region, Total and Count and both columns blank, the label is Region and the value is
        // Count.
        var keys = ((IDictionary<string, object>)section.Result[0]).Keys.ToList();
        var label = string.IsNullOrWhiteSpace(section.LabelColumn) ? keys.First() : section.LabelColumn;
        var value = string.IsNullOrWhiteSpace(section.ValueColumn) ? keys.Last() : section.ValueColumn;
        // A row missing the label column gets a null label. A missing or null value counts as 0,
        // and any other value must convert to double.
        return section.Result.Cast<IDictionary<string, object>>()
            .Select(row => new ChartPoint(row.TryGetValue(label, out var l) ? l?.ToString() : null, row.TryGetValue(value, out var v) && v != null ? Convert.ToDouble(v) : 0))
            .ToList();
    }

    /// <summary>
    /// Opens on the selected section's query, or on empty text when no section is selected.
    /// </summary>
    private StandaloneEditorConstructionOptions EditorOptions(StandaloneCodeEditor editor)
        => new() { Language = "sql", AutomaticLayout = true, Value = _selectedSection?.Query ?? "" };

    /// <summary>Takes the query in the editor back into the section it edits.</summary>
    private async Task SyncEditor()
    {
        // Static content sections are skipped, so their Query is never overwritten with editor
        // text.
        if (_isEditorLoaded && _monacoEditor != null && _selectedSection != null && _selectedSection.ReportComponentTypeCodeId != ReportComponentType.StaticContent.Id)
            _selectedSection.Query = await _monacoEditor.GetValue();
    }

    private async Task SelectSection(DashboardSectionViewModel section)
    {
        // Syncing before the switch saves edits to the old section before _selectedSection
        // changes.
        await SyncEditor();
        _isEditorLoaded = false;
        _selectedSection = section;
        _sectionContext = new EditContext(section);
    }

    /// <summary>
    /// The new section becomes the selected one, so its query opens in the editor at once.
    /// </summary>
    private async Task AddSection()
    {
        var type = _componentTypes.FirstOrDefault(x => x.Id == _newSectionElementTypeId);
        if (type == null)
            return;
        var section = new DashboardSectionViewModel
        {
            ReportComponentTypeCodeId = type.Id,
            ReportComponentTypeCodeValueAsString = type.ValueAsString,
            SectionName = type.DisplayName,
            ConnectionId = _connections.FirstOrDefault()?.Id,
            IsNew = true
        };
        _report.DashboardReport.DashboardSections.Add(section);
        _newSectionElementTypeId = null;
        await SelectSection(section);
    }

    /// <summary>
    /// With two parameters already present, the new one gets ProgrammaticName param3 and Order 2.
    /// </summary>
    private void AddParameter()
    {
        var type = _parameterTypes.FirstOrDefault(x => x.Id == _newParameterTypeId);
        if (type == null)
            return;
        _report.ReportParameters.Add(new ReportParameterViewModel
        {
            ParameterTypeCodeId = type.Id,
            Name = type.DisplayName,
            ProgrammaticName = "param" + (_report.ReportParameters.Count + 1),
            ConnectionId = _connections.FirstOrDefault()?.Id,
            Order = _report.ReportParameters.Count,
            // The settings of the chosen type, which its editor fills in.
            ParamDate = type.Id == ReportParameterType.Date.Id ? new() : null,
            ParamDropdown = type.Id == ReportParameterType.Dropdown.Id ? new() : null,
            ParamDropdownQuery = type.Id == ReportParameterType.DropdownQuery.Id ? new() : null,
            ParamDropdownAutocomplete = type.Id == ReportParameterType.Autocomplete.Id ? new() : null,
            IsNew = true
        });
        _newParameterTypeId = null;
    }

    /// <summary>Fills a Dropdown Query parameter's options from its query, with the external parameters' values.</summary>
    private async Task LoadOptions(ReportParameterViewModel parameter)
    {
        // Clears the previous error and flag before the options are filled again.
        parameter.ErrorMessage = null;
        parameter.IsHaveValidationError = false;
        await QueryService.FillDropdownResult(parameter, _report.ReportParameters.Where(x => x.ParameterTypeCodeId == ReportParameterType.ExternalParameter.Id).ToList());
    }

    /// <summary>Takes the typed text as the value and asks the parameter's query for the matching suggestions.</summary>
    private async Task Autocomplete(ReportParameterViewModel parameter, string text)
    {
        // The text is stored before the empty check, so clearing the box also clears the value.
        parameter.Value = text;
        parameter.ErrorMessage = null;
        if (string.IsNullOrEmpty(text) || !parameter.ConnectionId.HasValue)
            return;
        try
        {
            var suggestions = await DashboardService.GetAutocompleteResult(text, parameter, _report.ReportParameters);
            // An answer for an earlier text arrives late; only the one for the text still in the box is kept.
            if (parameter.Value == text)
                parameter.ParamDropdown = suggestions;
        }
        catch (Exception ex)
        {
            // The error is shown on the parameter itself rather than in a toast.
            parameter.ErrorMessage = ex.Message;
        }
    }

    /// <summary>Runs every section with the parameters' values and shows the results.</summary>
    private async Task Generate()
    {
        // Ensures the text currently in the editor is the query that runs.
        await SyncEditor();
        _isLoading = true;
        foreach (var section in _report.DashboardReport.DashboardSections)
        {
            section.ErrorMessage = null;
            // Static content sections and sections without a connection are skipped, but their old
            // error is still cleared.
            if (section.ReportComponentTypeCodeId == ReportComponentType.StaticContent.Id || !section.ConnectionId.HasValue)
                continue;
            // Each run starts again from the first page.
            section.NextPage = 1;
            var result = await DashboardService.GenerateReportDapper(section, _report.ReportParameters);
            // A failed run shows its error and no rows of an earlier run.
            section.ErrorMessage = result.Status == ServiceResultStatusEnum.Success ? null : result.Message;
            section.Result = section.ErrorMessage == null ? result.Result.Items : new();
            // Re-renders after each section, so results appear one by one rather than only when
            // the loop ends.
            StateHasChanged();
            // Only one viewer is loaded, checked in this order. The server-side grid also gets the
            // total row count for paging, or 0 when there is no result.
            if (section.GridServerside != null)
                await section.GridServerside.Load(section.Result, section.Id, section, _report.ReportParameters, result.Result?.TotalItems ?? 0);
            else if (section.Pivot != null)
                await section.Pivot.Load(section.Result, section.PivotDefaultReportDesign);
            else if (section.GridClientside != null)
                await section.GridClientside.Load(section.Result, section.TotalColumns, true);
        }
        // A last execution is recorded only for a saved report run outside edit mode.
        if (_report.Id.HasValue && !_editMode)
            await ReportService.UpdateLastExecution(_report.Id.Value);
        _isLoading = false;
        _isReportGenerated = true;
    }

    /// <summary>Downloads the section's rows as a workbook; a query that fails shows its error.</summary>
    private async Task ExportToExcel(DashboardSectionViewModel section)
    {
        try
        {
            await DashboardService.ExportToExcel(section, _report.ReportParameters);
        }
        catch (Exception ex)
        {
            ToastService.ShowError(ex.Message);
        }
    }

    /// <summary>
    /// Because of &amp;=, validation does not stop at the first failure, so every invalid section
    /// and parameter gets its error flag in one pass.
    /// </summary>
    private async Task Save()
    {
        await SyncEditor();
        var valid = _reportContext.Validate();
        var sectionValidator = new DashboardSectionViewModelValidator();
        foreach (var section in _report.DashboardReport.DashboardSections)
        {
            section.IsHaveValidationError = !sectionValidator.Validate(section).IsValid;
            valid &= !section.IsHaveValidationError;
        }
        var parameterValidator = new ReportParameterViewModelValidator();
        foreach (var parameter in _report.ReportParameters)
        {
            parameter.IsHaveValidationError = !parameterValidator.Validate(parameter).IsValid;
            valid &= !parameter.IsHaveValidationError;
        }
        if (!valid)
        {
            ToastService.ShowError(A["PleaseFillAllRequiredFields"]);
            return;
        }

        _isLoading = true;
        var result = await ReportService.Save(_report);
        _isLoading = false;
        if (result.Status != ServiceResultStatusEnum.Success)
        {
            ToastService.ShowError(result.Message);
            return;
        }
        // Forces a full reload onto the saved report's page, which also picks up the id of a newly
        // created report.
        NavigationManager.NavigateTo($"/dashboard/show/{result.Result.Id}", true);
    }

    private async Task Follow()
    {
        // Needs a saved report, because the null-forgiving Value throws when Id is null.
        var result = await ReportService.SetFollowingState(_report.Id!.Value);
        if (result.Status == ServiceResultStatusEnum.Success)
            _report.IsInFollowList = result.Result;
    }

    private async Task SavePivotDesign(DashboardSectionViewModel section)
    {
        // Nothing is stored when the pivot cannot return its design.
        var (success, design) = await section.Pivot.GetReportDesign();
        if (!success)
            return;
        // The design is kept on the section before the server call, so it stays in place even when
        // the save fails.
        section.PivotDefaultReportDesign = design;
        var result = await ReportService.SavePivotDefaultDesign(section.Id!.Value, design);
        if (result.Status == ServiceResultStatusEnum.Success)
            ToastService.ShowSuccess(A["SuccessMessage"]);
        else
            ToastService.ShowError(result.Message);
    }
}
