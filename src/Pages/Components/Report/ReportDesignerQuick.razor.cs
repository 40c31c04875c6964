/*
 * Drives a modal wizard, drawn entirely through RenderTreeBuilder, that creates a quick report
 * from a single database query. Step 0 picks the report type. AI and scheduled types leave for
 * other pages, and a dashboard then asks for a single grid or a full dashboard, where the full
 * dashboard also leaves. Single-grid dashboards then walk through general data, connection,
 * component type, grid options and a Monaco SQL editor, after which Save validates the model and
 * sends it to ReportService. Next and Previous change the wizard state (_step, _dashboardType,
 * _dashboardTypeSelect, Model), and every render reads it back to choose which step to draw. Open
 * resets that state before each use, and OnAfterRenderAsync seeds the editor once it appears in
 * the page.
 */
using BlazorMonaco.Editor;
using Blazored.FluentValidation;
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using Microsoft.JSInterop;
using Radzen.Blazor;
using Bridatec.Common.ServiceResult;
using Bridatec.Data;
using Bridatec.Data.Enums;
using Bridatec.Data.Pocos;
using Bridatec.Data.ReportDal;
using Bridatec.Data.ViewModels;
using Bridatec.Resources;
using Bridatec.Services;
using Bridatec.Utils;
using Bridatec.Utils.Identity;
using Syncfusion.Blazor.Navigations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using static Bridatec.Data.Enums.Enums;

namespace Bridatec.Pages.Components.Report;

/// <summary>
/// Plain ComponentBase with a hand-written BuildRenderTree, so all markup comes from the Render
/// region below. Each helper opens its own region, so its sequence numbers only need to stay unique
/// within that region.
/// </summary>
public class ReportDesignerQuick : ComponentBase
{
    [Inject]
    private NavigationManager NavigationManager { get; set; }
    [Inject]
    private IStringLocalizer<App> A { get; set; }
    [Inject]
    private IToastService ToastService { get; set; }
    /// <summary>
    /// Only DaysToStoreShare is read here: when it is above zero, the report type step offers a
    /// third, scheduled option and switches to three columns.
    /// </summary>
    [Inject]
    private IOptions<AppSettings> options { get; set; }
    [Inject]
    private IIdentityHandler IdentityHandler { get; set; }
    [Inject]
    private IBridatecLogger BridatecLogger { get; set; }
    [Inject]
    private DatabaseReader DatabaseReader { get; set; }
    [Inject]
    private IQueryService QueryService { get; set; }
    [Inject]
    private IUserService UserService { get; set; }
    [Inject]
    private ICodelistService CodelistService { get; set; }
    [Inject]
    private IConnectionService ConnectionService { get; set; }
    [Inject]
    private ITagService TagService { get; set; }
    [Inject]
    private IReportService ReportService { get; set; }
    [Inject]
    private IJSRuntime JSRuntime { get; set; }

    /// <summary>
    /// Set by the reference capture in BuildRenderTree, so it is null until this component has
    /// rendered once; Open, Close and Save all depend on it being set.
    /// </summary>
    private Modal Modal { get; set; }
    [Parameter]
    public EventCallback<ReportViewModel> OnInserted { get; set; }
    /// <summary>
    /// Copied into Model.DataServeTypeCodeId on every Open, so a parent can preselect the report
    /// type on step 0.
    /// </summary>
    [Parameter]
    public Guid? DataServeTypeCodeId { get; set; }
    /// <summary>
    /// Loaded once in OnInitializedAsync and bound as the data of the authorized users dropdown in
    /// the general step.
    /// </summary>
    private List<UserViewModel> Users { get; set; }

    /// <summary>
    /// Replaced with a fresh instance by Open and by Close, so nothing typed in one session carries
    /// over to the next; the EditForm receives whichever instance is current at render time.
    /// </summary>
    public QuickReportViewModel Model { get; set; } = new QuickReportViewModel();
    private List<CodeViewModel> ReportComponentTypes { get; set; } = new List<CodeViewModel>();
    private List<ConnectionViewModel> ConnectionList { get; set; } = new List<ConnectionViewModel>();
    private List<TagViewModel> TagList { get; set; } = new List<TagViewModel>();
    private List<string> Tables { get; set; } = new List<string>();

    /// <summary>
    /// Wizard position from 0 to 5. Next raises it, and Previous lowers it only from step 1 upward,
    /// because the Previous button is drawn only when _step is above 0.
    /// </summary>
    private byte _step = 0;
    /// <summary>
    /// Raised by Next when a dashboard reaches step 5 and lowered by OnAfterRenderAsync only after
    /// the editor element is found. Until then every later render retries the seeding.
    /// </summary>
    private bool _initSqlEditor = false;
    /// <summary>
    /// Holds the exception text from the last failed RunQuery; RenderQueryStep shows it as an alert
    /// while it has a value.
    /// </summary>
    private string _queryErrorMessage;
    private readonly Guid _componentId = Guid.NewGuid();

    /// <summary>
    /// Captured from the AddConnection component that BuildRenderTree places outside the modal; the
    /// connection step's create button opens its popup through this reference.
    /// </summary>
    private AddConnection _addConnection;
    /// <summary>
    /// Captured inside RenderQueryStep, so it is only set while step 5 is on screen; RunQuery loads
    /// query results into it.
    /// </summary>
    private Table _table;
    /// <summary>
    /// Dashboard sub-choice from RenderDashboardTypeStep: 1 for a single grid report, 2 for a full
    /// dashboard, null while nothing is picked. Next redirects on 2 and continues the wizard
    /// otherwise.
    /// </summary>
    private int? _dashboardType = null;
    /// <summary>
    /// True while step 0 shows the dashboard sub-choice instead of the report type picker; Next
    /// sets it and clears it, and Previous and Open reset it.
    /// </summary>
    private bool _dashboardTypeSelect = false;

    private bool _isEditorLoaded = false;
    /// <summary>
    /// Captured only while the query step is rendered, so it is null before step 5. FormatSql
    /// checks for that, but the seeding in OnAfterRenderAsync, Save and RunQuery use it directly.
    /// </summary>
    private StandaloneCodeEditor _monacoEditor;

    /// <summary>
    /// Runs once per component instance, awaiting each list in turn. Later Open calls reuse these
    /// lists, which grow only through OnTagInserted and OnConnectionInserted.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        ConnectionList = await ConnectionService.GetList();
        Users = await UserService.GetList<UserViewModel>();
        TagList = await TagService.GetList();
        ReportComponentTypes = await CodelistService.GetCodeListByCodeTypeId<CodeViewModel>(ReportComponentType.CodeListType.CodelistTypeId);
    }

    /// <summary>
    /// Runs after every render, but does work only while _initSqlEditor is set. Checking for the
    /// sql-editor element through JS interop ensures the Monaco editor exists before SetValue is
    /// called on it.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (_initSqlEditor)
        {
            var exists = await JSRuntime.InvokeAsync<bool>("checkIsElementExists", "sql-editor");

            if (exists)
            {
                // Only sample connections get a seeded query. First throws if ConnectionId is not
                // in ConnectionList, and a sample connection of any other source leaves sql empty,
                // so the editor is cleared.
                if (Model.ConnectionId != null && ConnectionList.First(x => x.Id == Model.ConnectionId).IsSample)
                {
                    string sql = "";
                    if (Model.ConnectionId != null && ConnectionList.First(x => x.Id == Model.ConnectionId).ConnectionSourceCodeId == ConnectionSource.PostgreSql.Id)
                    {
                        // PostgreSQL form of the sample query: the 100 newest order lines with
                        // customer, employee, product, discounted price and shipping target, using
                        // snake_case names and concat().
                        sql = @"select
	                                    c.company_name as ""Customer"",
	                                    concat(e.first_name, ' ', e.last_name) as ""Sales Employee"",
	                                    o.order_date as ""Order Date"",
                                        p.product_name as ""Product"",
                                        od.quantity as ""Quantity"",
                                        round(CAST((od.unit_price * od.quantity * (1 - od.discount)) as numeric), 2) as ""Price"",
                                        concat(o.ship_city, '/', o.ship_country) as ""Sent to"",
                                        o.freight as ""Freight""
                                    from
	                                    orders o
	                                    inner join order_details od on o.order_id = od.order_id
	                                    inner join products p  on p.product_id = od.product_id
	                                    inner join customers c on c.customer_id = o.customer_id
	                                    inner join employees e on e.employee_id = o.employee_id
                                    order by o.order_date desc
                                    limit 100";
                    }

                    if (Model.ConnectionId != null && ConnectionList.First(x => x.Id == Model.ConnectionId).ConnectionSourceCodeId == ConnectionSource.Sqlite.Id)
                    {
                        // SQLite form of the same sample query: the column names have no
                        // underscores and strings are joined with || in place of concat().
                        sql = @"select
                                        c.companyname as ""Customer"",
                                        (e.firstname || ' ' || e.lastname) as ""Sales Employee"",
                                        o.orderdate as ""Order Date"",
                                        p.productname as ""Product"",
                                        od.quantity as ""Quantity"",
                                        round(CAST((od.unitprice * od.quantity * (1 - od.discount)) as numeric), 2) as ""Price"",
                                        (o.shipcity || '/' || o.shipcountry) as ""Sent to"",
                                        o.freight as ""Freight""
                                    from
                                        orders o
                                        inner join orderdetails od on o.orderid = od.orderid
                                        inner join products p  on p.productid = od.productid
                                        inner join customers c on c.customerid = o.customerid
                                        inner join employees e on e.employeeid = o.employeeid
                                    order by o.orderdate desc
                                    limit 100";
                    }
                    // The text is set first and then FormatSql reads it back from the editor, so
                    // the seeded query is shown already formatted.
                    await _monacoEditor.SetValue(sql);
                    await FormatSql();
                }
                // Cleared only inside the exists branch, so a render that happens before the
                // editor element is in the page leaves the flag on for the next render.
                _initSqlEditor = false;
            }
        }
    }

    /// <summary>
    /// Starts a clean session: a new model preset with the parameter's type, step 0 and no
    /// dashboard sub-choice. StateHasChanged is needed because a parent calls this method directly,
    /// outside any event handler of this component that would re-render it.
    /// </summary>
    public void Open()
    {
        Model = new QuickReportViewModel();
        Model.DataServeTypeCodeId = DataServeTypeCodeId;
        _step = 0;
        _dashboardType = null;
        _dashboardTypeSelect = false;
        Modal.Open("modal-lg");
        StateHasChanged();
    }

    /// <summary>
    /// Drops the model but leaves _step and the dashboard flags as they are; Open resets those
    /// before the modal is shown again.
    /// </summary>
    public void Close()
    {
        Model = new QuickReportViewModel();
        Modal.Close();
        StateHasChanged();
    }

    /// <summary>
    /// Reached through the EditForm's OnValidSubmit, so the form validator has already accepted
    /// Model. The report and dashboard validators are then run again explicitly.
    /// </summary>
    private async Task Save()
    {
        var reportValidator = new QuickReportViewModelValidator();
        var reportValidatorResult = await reportValidator.ValidateAsync(Model);

        var valid = false;

        // valid can only become true in this branch, so for any other DataServeTypeCodeId the
        // method ends with the required-fields error.
        if (Model.DataServeTypeCodeId == DataServeType.Dashboard.Id)
        {
            // A single editor supplies the query, so every non-static section receives the same
            // text. The wizard builds exactly one section, but any blank query aborts before
            // validation.
            foreach (var item in Model.DashboardReport.DashboardSections.Where(x => x.ReportComponentTypeCodeId != ReportComponentType.StaticContent.Id))
            {
                item.Query = await _monacoEditor.GetValue();
                if (string.IsNullOrWhiteSpace(item.Query))
                {
                    ToastService.ShowError(A["ErrorMessage"]);
                    return;
                }
            }

            var dashboardValidator = new DashboardReportViewModelValidator();
            var dashboardValidatorResult = await dashboardValidator.ValidateAsync(Model.DashboardReport);

            valid = reportValidatorResult.IsValid && dashboardValidatorResult.IsValid;
        }

        if (valid)
        {
            // Blocks the element whose id matches the modal's Id set in BuildRenderTree. On
            // success NavigateTo with forceLoad reloads the page, so no unblock is needed on that
            // path.
            await JSRuntime.InvokeVoidAsync("BlockUI.block", "addQuickReportModal");
            var response = await ReportService.Save(Model);

            if (response.Status == ServiceResultStatusEnum.Success)
            {
                // Example: a saved report whose result Id is G opens /dashboard/show/G with a full
                // browser load, not a client-side route change.
                NavigationManager.NavigateTo($"/dashboard/show/{response.Result.Id}", true);
                Modal.Close();
                return;
            }
            else
            {
                ToastService.ShowError(response.Message);
            }
            await JSRuntime.InvokeVoidAsync("BlockUI.unblock", "addQuickReportModal");
        }
        else
        {
            ToastService.ShowError(A["PleaseFillAllRequiredFields"]);
        }
    }

    /// <summary>
    /// Callback from the AddTag component: appends the new tag so the tag dropdown lists it, but
    /// does not select it.
    /// </summary>
    private void OnTagInserted(TagViewModel vm)
    {
        TagList.Add(vm);
        StateHasChanged();
    }

    /// <summary>
    /// Callback from AddConnection. Every new connection joins the list, but only a Database-source
    /// connection becomes the selection, matching the dropdown, which shows only those. The section
    /// is then synced either way.
    /// </summary>
    private void OnConnectionInserted(ConnectionViewModel vm)
    {
        ConnectionList.Add(vm);
        if (vm.ConnectionSourceTypeCodeId == ConnectionSourceType.Database.Id)
            Model.ConnectionId = vm.Id;

        OnDatabaseConnectionSelected();
        StateHasChanged();
    }

    /// <summary>
    /// Mirrors Model.ConnectionId into the single dashboard section. It assumes DashboardReport
    /// already has a section, which Next builds at the end of step 0 for dashboards.
    /// </summary>
    private void OnDatabaseConnectionSelected()
    {
        if (Model.DataServeTypeCodeId == DataServeType.Dashboard.Id)
        {
            Model.DashboardReport.DashboardSections[0].ConnectionId = Model.ConnectionId;
        }
    }

    /// <summary>
    /// Step 0 decides where the wizard goes. Example: Dashboard with no sub-choice shows the
    /// sub-choice and stays. Picking 2 leaves for /dashboard/add. Picking 1 clears the flag and
    /// calls Next again, which now falls through, builds DashboardReport and moves to step 1.
    /// </summary>
    private async Task Next()
    {
        if (_step == 0)
        {
            // AI and scheduled reports are built on their own designer pages; forceLoad makes
            // these full page loads.
            if (Model.DataServeTypeCodeId == DataServeType.AI.Id)
            {
                NavigationManager.NavigateTo($"/reportdesigner", true);
                return;
            }
            if (Model.DataServeTypeCodeId == DataServeType.Email.Id)
            {
                NavigationManager.NavigateTo($"/reportdesigneremail", true);
                return;
            }
            // IsStepInvalid does not check _dashboardType, so pressing Next with no sub-choice
            // lands here again and keeps showing the choice.
            if (Model.DataServeTypeCodeId == DataServeType.Dashboard.Id && _dashboardType == null)
            {
                _dashboardTypeSelect = true;
                StateHasChanged();
                return;
            }
            if (_dashboardTypeSelect)
            {
                if (_dashboardType == 2)
                {
                    NavigationManager.NavigateTo($"/dashboard/add", true);
                    return;
                }
                else
                {
                    _dashboardTypeSelect = false;
                    await Next();
                    return;
                }
            }
            // Each pass through step 0 replaces DashboardReport, so going back to step 0 discards
            // earlier section settings but keeps the chosen connection. The one full-width section
            // is what steps 3 to 5 and OnDatabaseConnectionSelected index as [0].
            if (Model.DataServeTypeCodeId == DataServeType.Dashboard.Id)
            {
                Model.DashboardReport = new DashboardReportViewModel();
                Model.DashboardReport.DashboardSections.Add(new DashboardSectionViewModel
                {
                    Order = 1,
                    ColumnCss = "col-md-12",
                    Culture = "en-US",
                    ConnectionId = Model.ConnectionId
                });
            }
        }

        // With the three types the radio offers, only Dashboard gets past step 0, so the step 5
        // check below is the normal arrival at the query editor.
        _step++;
        // Every arrival at step 5 re-arms the editor seeding and, for grid types other than
        // server-side, turns on a 1000-row limit again, even if the user changed it on an earlier
        // visit.
        if (_step == 5 && (Model.DataServeTypeCodeId == DataServeType.Dashboard.Id))
        {
            _initSqlEditor = true;
            if (Model.DashboardReport.DashboardSections[0].ReportComponentTypeCodeId != ReportComponentType.GridServerside.Id)
            {
                Model.DashboardReport.DashboardSections[0].AllowLimit = true;
                Model.DashboardReport.DashboardSections[0].Limit = 1000;
            }
        }
        StateHasChanged();
    }

    /// <summary>
    /// Going from step 1 back to 0 forgets the dashboard sub-choice, so step 0 shows the report
    /// type picker again and the next Next asks for the sub-choice again.
    /// </summary>
    private void Previous()
    {
        if (_step == 1)
        {
            _dashboardType = null;
            _dashboardTypeSelect = false;
        }

        _step--;
        StateHasChanged();
    }

    /// <summary>
    /// Evaluated on each render of the footer to set the Next button's disabled attribute. Steps 4
    /// and 5 never block, and step 3 blocks only dashboards that have no component type yet.
    /// </summary>
    private bool IsStepInvalid()
    {
        if (_step == 0)
        {
            if (Model.DataServeTypeCodeId == null)
            {
                return true;
            }
        }
        else if (_step == 1)
        {
            // The name must have a value and be at most 250 characters. Example: 251 characters
            // keeps Next disabled.
            if (!Model.Name.HasValue() || Model.Name.Length > 250)
            {
                return true;
            }

            // If access is restricted, at least one authorized user must be selected.
            if (!Model.AreAllUsersHavePermission && Model.UserIds.Count() == 0)
            {
                return true;
            }
        }
        else if (_step == 2)
        {
            if (Model.ConnectionId == null)
            {
                return true;
            }
        }
        else if (_step == 3)
        {
            if (Model.DataServeTypeCodeId == DataServeType.Dashboard.Id)
            {
                if (Model.DashboardReport.DashboardSections[0].ReportComponentTypeCodeId == null)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Decides when the footer swaps Next for the submit button. With a type selected, that happens
    /// at step 5. With none selected, it returns 1, so step 0 still shows a Next button, which
    /// IsStepInvalid keeps disabled.
    /// </summary>
    private byte GetLastStep()
    {
        if (Model.DataServeTypeCodeId.HasValue)
            return 5;

        return 1;
    }

    #region SQL

    /// <summary>
    /// Passed to the editor as its ConstructionOptions callback; the editor argument is not read.
    /// It sets SQL highlighting, a compact font, no line numbers, folding or minimap, and automatic
    /// layout so the editor follows the size of its container.
    /// </summary>
    private StandaloneEditorConstructionOptions EditorConstructionOptions(StandaloneCodeEditor editor)
    {
        return new StandaloneEditorConstructionOptions
        {
            AutomaticLayout = true,
            Language = "sql",
            LineHeight = 16,
            FontSize = 12,
            CodeLens = true,
            LineNumbers = "off",
            Folding = false,
            FixedOverflowWidgets = true,
            ScrollBeyondLastLine = false,
            Suggest = new SuggestOptions(),
            Minimap = new EditorMinimapOptions() { Enabled = false },
        };
    }

    /// <summary>
    /// Round-trips the editor text through the page's formatSql JS function; it does nothing when
    /// the editor has not been rendered.
    /// </summary>
    private async Task FormatSql()
    {
        if (_monacoEditor != null)
        {
            var query = await _monacoEditor.GetValue();
            string formattedSql = await JSRuntime.InvokeAsync<string>("formatSql", query);
            await _monacoEditor.SetValue(formattedSql);
        }
    }

    /// <summary>
    /// Previews the editor's query against the chosen connection without storing it; Save reads the
    /// editor separately.
    /// </summary>
    private async Task RunQuery()
    {
        _queryErrorMessage = null;
        var query = await _monacoEditor.GetValue();

        if (string.IsNullOrWhiteSpace(query))
        {
            ToastService.ShowError(A["QueryFieldCannotBeEmpty"]);
            return;
        }

        // Blocks with no element id, unlike Save, which targets the modal; the unblock below runs
        // on both the success and the failure path because the catch does not rethrow.
        await JSRuntime.InvokeVoidAsync("BlockUI.block");

        try
        {

            // Model.ConnectionId.Value throws if no connection is chosen; step 2 keeps Next
            // disabled until one is. Results are loaded with the "MM/dd/yyyy" date format.
            var result = await QueryService.RunQuery(Model.ConnectionId.Value, query, null);
            _table.Load(result, "MM/dd/yyyy");
        }
        catch (Exception ex)
        {
            // Any failure from the query or from loading the table is shown inline through
            // _queryErrorMessage rather than propagating out of the handler.
            _queryErrorMessage = ex.Message;
        }

        await JSRuntime.InvokeVoidAsync("BlockUI.unblock");
        StateHasChanged();
    }
    #endregion

    #region Render

    /// <summary>
    /// AddConnection is rendered beside the modal rather than inside its body. The modal gets the
    /// id "addQuickReportModal" that Save's BlockUI calls use. Its body is an EditForm whose submit
    /// runs Save after form validation passes.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<AddConnection>(0);
        builder.AddComponentParameter(1, "OnInsertOrUpdated", EventCallback.Factory.Create<ConnectionViewModel>(this, OnConnectionInserted));
        builder.AddComponentReferenceCapture(2, value => _addConnection = (AddConnection)value);
        builder.CloseComponent();

        builder.OpenComponent<Modal>(3);
        builder.AddComponentParameter(4, "Id", "addQuickReportModal");
        builder.AddComponentParameter(5, "ModalLevel", ModalLevelEnum.Lvl0);
        builder.AddComponentParameter(6, "Title", (RenderFragment)(title =>
        {
            title.AddContent(0, A["Report"].Value);
            title.AddContent(1, " ");
            title.AddContent(2, A["Add"].Value);
        }));
        builder.AddComponentParameter(7, "Body", (RenderFragment)(body =>
        {
            body.OpenComponent<EditForm>(0);
            body.AddComponentParameter(1, "Model", Model);
            body.AddComponentParameter(2, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, Save));
            // The EditContext argument is ignored; the child content is always RenderForm, which
            // reads the current step from fields.
            body.AddComponentParameter(3, "ChildContent", (RenderFragment<EditContext>)(context => RenderForm));
            body.CloseComponent();
        }));
        builder.AddComponentReferenceCapture(8, value => Modal = (Modal)value);
        builder.CloseComponent();
    }

    /// <summary>
    /// FluentValidationValidator connects FluentValidation to the EditForm's EditContext, and
    /// ValidationSummary lists its messages. One step body is then chosen from _step and the report
    /// type, and the footer is always drawn last.
    /// </summary>
    private void RenderForm(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentValidationValidator>(0);
        builder.CloseComponent();
        builder.OpenComponent<ValidationSummary>(1);
        builder.CloseComponent();

        var isDashboard = Model.DataServeTypeCodeId == DataServeType.Dashboard.Id;

        if (_step == 0)
        {
            if (isDashboard && _dashboardTypeSelect)
                RenderDashboardTypeStep(builder);
            else
                RenderReportTypeStep(builder);
        }
        else if (_step == 1)
        {
            RenderGeneralStep(builder);
        }
        else if (_step == 2)
        {
            RenderConnectionStep(builder);
        }
        else if (_step == 3 && isDashboard)
        {
            RenderComponentStep(builder);
        }
        else if (_step == 4 && isDashboard)
        {
            RenderOptionsStep(builder);
        }
        else if ((_step == 5 && isDashboard) || (_step == 4 && Model.DataServeTypeCodeId == DataServeType.Email.Id))
        {
            RenderQueryStep(builder);
        }

        RenderFooter(builder);
    }

    /// <summary>
    /// Option values 1 and 2 are the numbers Next compares _dashboardType against, 2 being the
    /// redirect to the full dashboard page.
    /// </summary>
    private void RenderDashboardTypeStep(RenderTreeBuilder builder)
    {
        RenderRadioGroup(builder, 10, "SelectDashboardType", "row mb-3", _dashboardType, value => _dashboardType = value, () => _dashboardType, items =>
        {
            RenderBoxedCheck(items, 0, "col-12 col-sm-6 mt-1", 1, "ph ph-table", A["SingleGridReport"].Value);
            RenderBoxedCheck(items, 1, "col-12 col-sm-6 mt-1", 2, "ph ph-presentation-chart", A["FullDashboard"].Value);
        });
    }

    private void RenderReportTypeStep(RenderTreeBuilder builder)
    {
        // Example: DaysToStoreShare 0 gives "col-12 col-sm-6 mt-1" for two options; any positive
        // value gives "col-12 col-sm-4 mt-1" to fit the third, scheduled option.
        var columnCss = "col-12 " + (options.Value.DaysToStoreShare > 0 ? "col-sm-4" : "col-sm-6") + " mt-1";

        RenderRadioGroup(builder, 11, "SelectReportType", "row mb-3", Model.DataServeTypeCodeId, value => Model.DataServeTypeCodeId = value, () => Model.DataServeTypeCodeId, items =>
        {
            RenderBoxedCheck(items, 0, columnCss, DataServeType.Dashboard.Id, "ph ph-gauge", A["Dashboard"].Value);
            RenderBoxedCheck(items, 1, columnCss, DataServeType.AI.Id, "ph ph-brain", A["AI"].Value);
            if (options.Value.DaysToStoreShare > 0)
                RenderBoxedCheck(items, 2, "col-12 col-sm-4 mt-1", DataServeType.Email.Id, "ph ph-calendar-check", A["Scheduled"].Value);
        });
    }

    /// <summary>
    /// Region 12 holds name, tags, description, flags and authorized users. Each AddBinding call
    /// takes three sequence numbers, so the numbering after it jumps by three (12 to 15, 34 to 37,
    /// 48 to 51).
    /// </summary>
    private void RenderGeneralStep(RenderTreeBuilder builder)
    {
        builder.OpenRegion(12);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "row row-sm");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "col-md-8");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "form-group mb-3");
        builder.OpenElement(6, "label");
        builder.AddAttribute(7, "class", "form-label required");
        builder.AddContent(8, A["Name"].Value);
        builder.CloseElement();
        builder.OpenComponent<InputText>(9);
        builder.AddComponentParameter(10, "autocomplete", "off");
        builder.AddComponentParameter(11, "class", "form-control");
        AddBinding(builder, 12, Model.Name, value => Model.Name = value, () => Model.Name);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "col-md-4");
        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "form-group mb-3");
        builder.OpenElement(19, "label");
        builder.AddAttribute(20, "class", "form-label");
        builder.AddContent(21, A["Tags"].Value);
        // The AddTag component sits inside the label; a tag it creates comes back through
        // OnTagInserted and appears in the dropdown below.
        builder.OpenComponent<AddTag>(22);
        builder.AddComponentParameter(23, "OnInsertOrUpdated", EventCallback.Factory.Create<TagViewModel>(this, OnTagInserted));
        builder.CloseComponent();
        builder.CloseElement();
        builder.OpenComponent<RadzenDropDown<IEnumerable<Guid?>>>(24);
        builder.AddComponentParameter(25, "Placeholder", A["Tag"].Value);
        builder.AddComponentParameter(26, "AllowClear", true);
        builder.AddComponentParameter(27, "AllowFiltering", true);
        builder.AddComponentParameter(28, "FilterCaseSensitivity", Radzen.FilterCaseSensitivity.CaseInsensitive);
        builder.AddComponentParameter(29, "Multiple", true);
        builder.AddComponentParameter(30, "Data", TagList);
        builder.AddComponentParameter(31, "ValueProperty", "Id");
        builder.AddComponentParameter(32, "TextProperty", "TagName");
        builder.AddComponentParameter(33, "Style", "width:100%;");
        AddBinding(builder, 34, Model.TagIds, value => Model.TagIds = value, () => Model.TagIds);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "col-md-12");
        builder.OpenElement(39, "div");
        builder.AddAttribute(40, "class", "form-group mb-3");
        builder.OpenElement(41, "label");
        builder.AddAttribute(42, "class", "form-label");
        builder.AddContent(43, A["Description"].Value);
        builder.CloseElement();
        builder.OpenComponent<InputTextArea>(44);
        builder.AddComponentParameter(45, "class", "form-control");
        builder.AddComponentParameter(46, "autocomplete", "off");
        builder.AddComponentParameter(47, "rows", "3");
        AddBinding(builder, 48, Model.Description, value => Model.Description = value, () => Model.Description);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        // Featured and all-users flags are hidden for scheduled reports, so for those
        // AreAllUsersHavePermission keeps the value it already has.
        if (Model.DataServeTypeCodeId != DataServeType.Email.Id)
        {
            builder.OpenElement(51, "div");
            builder.AddAttribute(52, "class", "col-md-7");
            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "mb-3");
            builder.OpenElement(55, "div");
            RenderCheckbox(builder, 56, Model.IsFeatured, value => Model.IsFeatured = value, () => Model.IsFeatured, "IsFeatured");
            RenderCheckbox(builder, 57, Model.AreAllUsersHavePermission, value => Model.AreAllUsersHavePermission = value, () => Model.AreAllUsersHavePermission, "AreAllUsersHavePermission");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // Shown only while access is restricted. Toggling the checkbox re-renders through its
        // binding, so the dropdown appears or disappears at once, and step 1 validation then
        // requires a selection.
        if (!Model.AreAllUsersHavePermission)
        {
            builder.OpenElement(58, "div");
            builder.AddAttribute(59, "class", "col-md-5");
            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "mb-3");
            builder.OpenElement(62, "label");
            builder.AddAttribute(63, "class", "form-label");
            builder.AddContent(64, A["AuthorizedUsers"].Value);
            builder.CloseElement();
            builder.OpenComponent<RadzenDropDown<IEnumerable<Guid?>>>(65);
            builder.AddComponentParameter(66, "Placeholder", A["Choose"].Value);
            builder.AddComponentParameter(67, "AllowClear", true);
            builder.AddComponentParameter(68, "AllowFiltering", true);
            builder.AddComponentParameter(69, "FilterCaseSensitivity", Radzen.FilterCaseSensitivity.CaseInsensitive);
            builder.AddComponentParameter(70, "Multiple", true);
            builder.AddComponentParameter(71, "Data", Users);
            builder.AddComponentParameter(72, "TextProperty", "NameSurname");
            builder.AddComponentParameter(73, "ValueProperty", "Id");
            builder.AddComponentParameter(74, "Style", "width:100%;");
            AddBinding(builder, 75, Model.UserIds, value => Model.UserIds = value, () => Model.UserIds);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Lists only Database-source connections; for AI reports the column is half width. The create
    /// link opens the AddConnection popup, whose result reaches OnConnectionInserted and becomes
    /// the selection.
    /// </summary>
    private void RenderConnectionStep(RenderTreeBuilder builder)
    {
        builder.OpenRegion(13);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "row");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "col-md-" + (Model.DataServeTypeCodeId == DataServeType.AI.Id ? "6" : "12") + " mb-3");
        builder.OpenComponent<RadzenDropDown<Guid?>>(4);
        builder.AddComponentParameter(5, "Placeholder", "Select Your Database Connection");
        builder.AddComponentParameter(6, "Data", ConnectionList.Where(x => x.ConnectionSourceTypeCodeId == ConnectionSourceType.Database.Id));
        builder.AddComponentParameter(7, "TextProperty", "Name");
        builder.AddComponentParameter(8, "ValueProperty", "Id");
        builder.AddComponentParameter(9, "class", "w-100");
        // Change runs OnDatabaseConnectionSelected so the dashboard section follows the chosen
        // connection.
        builder.AddComponentParameter(10, "Change", EventCallback.Factory.Create<object>(this, OnDatabaseConnectionSelected));
        AddBinding(builder, 11, Model.ConnectionId, value => Model.ConnectionId = value, () => Model.ConnectionId);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(14, "<h6 class=\"mb-2 text-center\">or</h6>");

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "row");
        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "col-md-12 text-center");
        builder.OpenElement(19, "a");
        builder.AddAttribute(20, "href", "javascript:;");
        builder.AddAttribute(21, "class", "btn btn-success btn-icon h-32px");
        builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _addConnection.OpenPopup(null)));
        builder.AddMarkupContent(23, "<i class=\"ph ph-database me-2\"></i>");
        builder.OpenElement(24, "span");
        builder.AddAttribute(25, "class", "text-nowrap");
        builder.AddContent(26, A["CreateNew"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Offers only the server-side grid, client-side grid and pivot types from the loaded code
    /// list, each icon taken from ValueAsString2. The choice is stored on the single section that
    /// step 3 validation checks.
    /// </summary>
    private void RenderComponentStep(RenderTreeBuilder builder)
    {
        var section = Model.DashboardReport.DashboardSections[0];

        RenderRadioGroup(builder, 14, "SelectDashboardComponent", "row", section.ReportComponentTypeCodeId, value => section.ReportComponentTypeCodeId = value, () => section.ReportComponentTypeCodeId, items =>
        {
            foreach (var componentType in ReportComponentTypes.Where(x => x.Id == ReportComponentType.GridServerside.Id || x.Id == ReportComponentType.GridClientside.Id || x.Id == ReportComponentType.Pivot.Id))
            {
                RenderBoxedCheck(items, 0, "col-12 col-sm-4 mt-1", componentType.Id, componentType.ValueAsString2, componentType.DisplayName);
            }
        });
    }

    /// <summary>
    /// Options depend on the component picked in step 3. Both grids get paging, sorting, filtering,
    /// column chooser and export. Client-side grids add chart and grouping, server-side grids add
    /// user-defined reports, and a pivot shows only the define-reports option.
    /// </summary>
    private void RenderOptionsStep(RenderTreeBuilder builder)
    {
        var section = Model.DashboardReport.DashboardSections[0];
        var isClientside = section.ReportComponentTypeCodeId == ReportComponentType.GridClientside.Id;
        var isServerside = section.ReportComponentTypeCodeId == ReportComponentType.GridServerside.Id;

        builder.OpenRegion(15);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "row row-sm mb-2");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "col-md-12");
        builder.OpenElement(4, "div");

        if (isClientside || isServerside)
        {
            RenderCheckbox(builder, 5, section.AllowPaging, value => section.AllowPaging = value, () => section.AllowPaging, "AllowPaging");
            RenderCheckbox(builder, 6, section.AllowSorting, value => section.AllowSorting = value, () => section.AllowSorting, "AllowSorting");
            RenderCheckbox(builder, 7, section.AllowFiltering, value => section.AllowFiltering = value, () => section.AllowFiltering, "AllowFiltering");
            RenderCheckbox(builder, 8, section.AllowColumnChooser, value => section.AllowColumnChooser = value, () => section.AllowColumnChooser, "AllowColumnChooser");

            if (isClientside)
            {
                RenderCheckbox(builder, 9, section.AllowChart, value => section.AllowChart = value, () => section.AllowChart, "AllowChart");
                RenderCheckbox(builder, 10, section.AllowGrouping, value => section.AllowGrouping = value, () => section.AllowGrouping, "AllowGrouping");
            }

            if (isServerside)
            {
                RenderCheckbox(builder, 11, section.AllowDefineReports, value => section.AllowDefineReports = value, () => section.AllowDefineReports, "AllowDefineReports");
            }

            // Only server-side grids get the export warning fragment appended after the checkbox
            // label.
            RenderCheckbox(builder, 12, section.AllowExport, value => section.AllowExport = value, () => section.AllowExport, "ExcelExport", isServerside ? (RenderFragment)RenderExcelExportWarning : null);
        }
        else if (section.ReportComponentTypeCodeId == ReportComponentType.Pivot.Id)
        {
            RenderCheckbox(builder, 13, section.AllowDefineReports, value => section.AllowDefineReports = value, () => section.AllowDefineReports, "CanUsersDefineReports");
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The second row holds client-side total columns, entered as comma-separated text, and a
        // page size field shown only while paging is on. Toggling paging re-renders through the
        // checkbox binding, so the field follows at once.
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "row row-sm");

        if (isClientside || isServerside)
        {
            if (isClientside)
            {
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "col-md-4");
                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "form-group mb-3");
                builder.OpenElement(26, "label");
                builder.AddAttribute(27, "class", "form-label");
                builder.AddContent(28, A["TotalColumns"].Value);
                builder.CloseElement();
                builder.OpenComponent<InputText>(29);
                builder.AddComponentParameter(30, "autocomplete", "off");
                builder.AddComponentParameter(31, "class", "form-control");
                AddBinding(builder, 32, section.TotalColumns, value => section.TotalColumns = value, () => section.TotalColumns);
                builder.CloseComponent();
                builder.OpenElement(35, "small");
                builder.AddAttribute(36, "class", "form-text text-muted");
                builder.AddContent(37, A["SeperateWithComma"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            if (section.AllowPaging)
            {
                builder.OpenElement(38, "div");
                builder.AddAttribute(39, "class", "col-md-4");
                builder.OpenElement(40, "div");
                builder.AddAttribute(41, "class", "form-group mb-3");
                builder.OpenElement(42, "label");
                builder.AddAttribute(43, "class", "form-label");
                builder.AddContent(44, A["PageSize"].Value);
                builder.CloseElement();
                builder.OpenComponent<InputNumber<int>>(45);
                builder.AddComponentParameter(46, "autocomplete", "off");
                builder.AddComponentParameter(47, "class", "form-control");
                AddBinding(builder, 48, section.ItemsPerPage, value => section.ItemsPerPage = value, () => section.ItemsPerPage);
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The resource text is wrapped in MarkupString, so it is inserted as HTML rather than escaped
    /// text, inside parentheses after the export label.
    /// </summary>
    private void RenderExcelExportWarning(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "small");
        builder.AddAttribute(1, "class", "form-text text-muted");
        builder.AddContent(2, " (");
        builder.AddContent(3, new MarkupString(A["ExcelExportWarning"].Value));
        builder.AddContent(4, ")");
        builder.CloseElement();
    }

    /// <summary>
    /// The toolbar carries a title, a format button bound to FormatSql and a run button bound to
    /// RunQuery. The editor's "sql-editor" id is what OnAfterRenderAsync waits for, and the Table
    /// below receives RunQuery's results.
    /// </summary>
    private void RenderQueryStep(RenderTreeBuilder builder)
    {
        builder.OpenRegion(16);
        builder.OpenComponent<SfToolbar>(0);
        builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(toolbar =>
        {
            toolbar.OpenComponent<ToolbarItems>(0);
            toolbar.AddComponentParameter(1, "ChildContent", (RenderFragment)(items =>
            {
                items.OpenComponent<ToolbarItem>(0);
                items.AddComponentParameter(1, "Align", ItemAlign.Left);
                items.AddComponentParameter(2, "Template", (RenderFragment)(template =>
                {
                    template.OpenElement(0, "h6");
                    template.AddContent(1, A["Query"].Value);
                    template.CloseElement();
                }));
                items.CloseComponent();

                items.OpenComponent<ToolbarItem>(3);
                items.AddComponentParameter(4, "PrefixIcon", "e-icons e-justify");
                items.AddComponentParameter(5, "TooltipText", A["FormatQuery"].Value);
                items.AddComponentParameter(6, "Align", ItemAlign.Right);
                items.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create<Syncfusion.Blazor.Navigations.ClickEventArgs>(this, FormatSql));
                items.CloseComponent();

                items.OpenComponent<ToolbarItem>(8);
                items.AddComponentParameter(9, "PrefixIcon", "e-icons e-play");
                items.AddComponentParameter(10, "TooltipText", A["RunQuery"].Value);
                items.AddComponentParameter(11, "Align", ItemAlign.Right);
                items.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create<Syncfusion.Blazor.Navigations.ClickEventArgs>(this, RunQuery));
                items.CloseComponent();
            }));
            toolbar.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<StandaloneCodeEditor>(2);
        builder.AddComponentParameter(3, "Id", "sql-editor");
        builder.AddComponentParameter(4, "ConstructionOptions", (Func<StandaloneCodeEditor, StandaloneEditorConstructionOptions>)EditorConstructionOptions);
        builder.AddComponentReferenceCapture(5, value => _monacoEditor = (StandaloneCodeEditor)value);
        builder.CloseComponent();

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "mt-1");
        builder.OpenComponent<Table>(8);
        builder.AddComponentParameter(9, "ShowClearButton", true);
        builder.AddComponentReferenceCapture(10, value => _table = (Table)value);
        builder.CloseComponent();

        // The close button dismisses the alert through Bootstrap's data-bs-dismiss attribute;
        // _queryErrorMessage itself is cleared only when RunQuery starts again.
        if (_queryErrorMessage.HasValue())
        {
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "col-12");
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "alert alert-danger border-0 alert-dismissible fade show");
            builder.OpenElement(15, "span");
            builder.AddAttribute(16, "class", "fw-semibold");
            builder.AddContent(17, _queryErrorMessage);
            builder.CloseElement();
            builder.AddMarkupContent(18, "<button type=\"button\" class=\"btn-close\" data-bs-dismiss=\"alert\"></button>");
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Previous appears from step 1 on and Cancel always calls Close. Before the last step, Next is
    /// shown and disabled by IsStepInvalid. At the last step a submit input takes its place, which
    /// submits the EditForm and leads to Save.
    /// </summary>
    private void RenderFooter(RenderTreeBuilder builder)
    {
        builder.OpenRegion(17);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "form-footer mt-4");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "d-flex");

        if (_step > 0)
        {
            builder.OpenElement(4, "button");
            builder.AddAttribute(5, "class", "btn btn-secondary me-1");
            builder.AddAttribute(6, "type", "button");
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Previous));
            builder.AddMarkupContent(8, "<i class=\"ph ph-arrow-circle-left me-1\"></i> ");
            builder.AddContent(9, A["Previous"].Value);
            builder.CloseElement();
        }

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "ms-auto");
        builder.OpenElement(12, "button");
        builder.AddAttribute(13, "type", "button");
        builder.AddAttribute(14, "class", "btn btn-light me-1");
        builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
        builder.AddContent(16, A["Cancel"].Value);
        builder.CloseElement();

        if (_step < GetLastStep())
        {
            builder.OpenElement(17, "button");
            builder.AddAttribute(18, "class", "btn btn-secondary me-1");
            builder.AddAttribute(19, "type", "button");
            builder.AddAttribute(20, "disabled", IsStepInvalid());
            builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Next));
            builder.AddContent(22, A["Next"].Value);
            builder.AddMarkupContent(23, " <i class=\"ph ph-arrow-circle-right ms-1\"></i>");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(24, "input");
            builder.AddAttribute(25, "type", "submit");
            builder.AddAttribute(26, "class", "btn btn-primary");
            builder.AddAttribute(27, "value", A["Add"].Value);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Wraps an InputRadioGroup bound through AddBinding, with a localized heading. The items
    /// fragment becomes the group's ChildContent so the InputRadio controls inside it join this
    /// group; AddBinding uses 10 to 12, hence ChildContent at 13.
    /// </summary>
    private void RenderRadioGroup<TValue>(RenderTreeBuilder builder, int sequence, string titleKey, string rowCss, TValue value, Action<TValue> setter, Expression<Func<TValue>> expression, RenderFragment items)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "h6");
        builder.AddAttribute(1, "class", "mb-2");
        builder.AddContent(2, A[titleKey].Value);
        builder.CloseElement();
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", rowCss);
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "col-md-12");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "row boxed-check-group boxed-check-outline-success");
        builder.OpenComponent<InputRadioGroup<TValue>>(9);
        AddBinding(builder, 10, value, setter, expression);
        builder.AddComponentParameter(13, "ChildContent", items);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// One boxed radio option: the InputRadio sits inside the label with the icon and text, so
    /// clicking anywhere on the box selects Value within the enclosing InputRadioGroup.
    /// </summary>
    private void RenderBoxedCheck<TValue>(RenderTreeBuilder builder, int sequence, string columnCss, TValue value, string iconCss, string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", columnCss);
        builder.OpenElement(2, "label");
        builder.AddAttribute(3, "class", "boxed-check");
        builder.OpenComponent<InputRadio<TValue>>(4);
        builder.AddComponentParameter(5, "class", "boxed-check-input");
        builder.AddComponentParameter(6, "Value", value);
        builder.CloseComponent();
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "boxed-check-label");
        builder.AddAttribute(9, "style", "text-align:center;");
        builder.OpenElement(10, "h2");
        builder.OpenElement(11, "i");
        builder.AddAttribute(12, "class", iconCss);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(13, "span");
        builder.AddContent(14, text);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Inline checkbox bound through AddBinding, which takes sequences 4 to 6, so the label span
    /// starts at 7. The optional extra fragment follows the label text; when it is null, nothing is
    /// added.
    /// </summary>
    private void RenderCheckbox(RenderTreeBuilder builder, int sequence, bool value, Action<bool> setter, Expression<Func<bool>> expression, string labelKey, RenderFragment extra = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, "class", "form-check form-check-inline");
        builder.OpenComponent<InputCheckbox>(2);
        builder.AddComponentParameter(3, "class", "form-check-input");
        AddBinding(builder, 4, value, setter, expression);
        builder.CloseComponent();
        builder.OpenElement(7, "span");
        builder.AddAttribute(8, "class", "form-check-label");
        builder.AddContent(9, A[labelKey].Value);
        builder.CloseElement();
        builder.AddContent(10, extra);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Supplies the Value, ValueChanged and ValueExpression trio that Blazor input components
    /// expect, using three consecutive sequence numbers that callers must leave free. Because the
    /// callback is created with this component as receiver, it re-renders after each change.
    /// </summary>
    private void AddBinding<TValue>(RenderTreeBuilder builder, int sequence, TValue value, Action<TValue> setter, Expression<Func<TValue>> expression)
    {
        builder.AddComponentParameter(sequence, "Value", value);
        builder.AddComponentParameter(sequence + 1, "ValueChanged", EventCallback.Factory.Create<TValue>(this, setter));
        // ValueExpression names the bound field for the EditContext, so validation messages and
        // field state attach to the right model member.
        builder.AddComponentParameter(sequence + 2, "ValueExpression", expression);
    }

    #endregion
}
