/*
 * Renders an admin-only form for creating or editing a report whose data is served by AI, built by
 * hand in BuildRenderTree rather than from markup. On initialization, non-admins are sent to
 * askAI; otherwise database and AI connections, users and tags are loaded, and FillReport either
 * starts a blank model or loads the report named by ReportId. Choosing a data connection reads its
 * tables and views into a two-level checkbox tree and re-checks any saved names, and choosing an
 * AI connection reloads the model list. On submit, Save turns the checked tree items into table
 * and view name lists, builds the prompt, runs two validators and saves. Every step reads and
 * writes the shared _selectedReport field, which load and import replace wholesale, so the form
 * binds to whatever object that field holds when it renders.
 */
using System.Collections;
using System.Linq.Expressions;
using System.Text.Json;
using Blazored.FluentValidation;
using FluentValidation.Results;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Bridatec.Common;
using Bridatec.Common.ServiceResult;
using Bridatec.Data.Enums;
using Bridatec.Data.ReportDal;
using Bridatec.Data.ViewModels;
using Bridatec.Pages.Components;
using Bridatec.Resources;
using Bridatec.Resources.Pages;
using Bridatec.Services;
using Bridatec.Services.Integrations;
using Bridatec.Utils;
using Bridatec.Utils.Identity;
using Radzen;
using Radzen.Blazor;
using Microsoft.Extensions.Localization;

namespace Bridatec.Pages;

/// <summary>
/// The second route makes ReportId optional; without it the page starts a new report.
/// </summary>
[Authorize]
[Route("/reportdesigner")]
[Route("/reportdesigner/{ReportId}")]
public class ReportDesigner : ComponentBase
{
    #region Params & Inject

    /// <summary>
    /// FillReport treats null or whitespace as a new report and otherwise passes the value to
    /// Guid.Parse, so a value that is not a Guid throws there.
    /// </summary>
    [Parameter] public string ReportId { get; set; }

    /// <summary>
    /// Set by the reference capture in BuildRenderTree, so it stays null until the first render.
    /// </summary>
    HelpModal HelpModal { get; set; }
    /// <summary>
    /// Set by the reference capture in BuildRenderTree; the modal hands an imported report back
    /// through OnImported, which calls UploadReport.
    /// </summary>
    ImportModal ImportModal { get; set; }

    [Inject] IStringLocalizer<App> A { get; set; }
    [Inject] IStringLocalizer<global::Bridatec.Resources.Pages.ReportDesigner> L { get; set; }

    [Inject] NavigationManager NavigationManager { get; set; }
    [Inject] IBridatecLogger BridatecLogger { get; set; }
    [Inject] IIdentityHandler IdentityHandler { get; set; }
    [Inject] PromptGenerator PromptGenerator { get; set; }
    [Inject] DatabaseReader DatabaseReader { get; set; }
    [Inject] ICultureHandler CultureHandler { get; set; }
    [Inject] ICodelistService CodelistService { get; set; }
    [Inject] ITagService TagService { get; set; }
    [Inject] IConnectionService ConnectionService { get; set; }
    [Inject] IReportParameterService ReportParameterService { get; set; }
    [Inject] IUserService UserService { get; set; }
    [Inject] IToastService ToastService { get; set; }
    [Inject] IUserDefinedReportService UserDefinedReportService { get; set; }
    [Inject] IDashboardService DashboardService { get; set; }
    [Inject] IAIReportService AIReportService { get; set; }
    [Inject] IReportService ReportService { get; set; }
    [Inject] IJSRuntime JSRuntime { get; set; }

    /// <summary>
    /// Every form field binds to this object. It starts with an empty AIReport so that bindings
    /// which read AIReport members work before FillReport runs; FillReport, UploadReport and the
    /// import path replace the whole instance.
    /// </summary>
    private ReportViewModel _selectedReport = new ReportViewModel()
    {
        AIReport = new AIReportViewModel(),
        DashboardReport = null,
        EmailReport = null
    };
    /// <summary>
    /// Connections whose source type is Database, filled in OnInitializedAsync; feeds the data
    /// connection dropdown and the import modal.
    /// </summary>
    List<ConnectionViewModel> ConnectionList { get; set; } = new List<ConnectionViewModel>();
    /// <summary>
    /// Connections whose source type is AI, taken from the same fetched list as ConnectionList.
    /// </summary>
    List<ConnectionViewModel> AIConnectionList { get; set; } = new List<ConnectionViewModel>();
    /// <summary>
    /// Models offered for the chosen AI connection; AIConnectionChanged rebuilds it and empties it
    /// when no connection matches.
    /// </summary>
    List<StandartDropdownViewModel> AIModelList { get; set; } = new List<StandartDropdownViewModel>();
    /// <summary>
    /// Stays null until OnInitializedAsync loads it, and is only rendered when
    /// AreAllUsersHavePermission is false.
    /// </summary>
    List<UserViewModel> Users { get; set; }
    List<TagViewModel> TagList { get; set; } = new List<TagViewModel>();
    System.Globalization.CultureInfo[] Cultures { get; set; }
    /// <summary>
    /// Root nodes of the table tree. DataConnectionChanged always adds Tables at index 0 and Views
    /// at index 1, and its re-check loops address them by those indexes.
    /// </summary>
    List<TableView> TableViews { get; set; } = new List<TableView>();

    /// <summary>
    /// Root node of the tree. BuildTreeLevels names TABLE_TYPE as the shown text and TABLES as the
    /// children by string, so renaming either property needs the same change there.
    /// </summary>
    class TableView
    {
        public IEnumerable<TableItem> TABLES { get; set; }
        public string TABLE_TYPE { get; set; }
    }

    /// <summary>
    /// Leaf of the tree; Type holds "Table" or "View", and TableSelectionChanged uses it to split
    /// the checked items into two lists.
    /// </summary>
    class TableItem
    {
        public string Type { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Typed as object because the tree reports checked nodes of both levels, so TableView roots
    /// can sit beside TableItem leaves and readers must filter by type before casting.
    /// </summary>
    IEnumerable<object> _checkedTableViews = new List<object>();

    #endregion

    #region Layout

    /// <summary>
    /// The two modals render first so their references are captured before the page content. Each
    /// call site keeps a fixed sequence number, as render-tree diffing requires. The EditForm's
    /// ChildContent ignores the EditContext and calls BuildForm, and a valid submit runs Save.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<HelpModal>(0);
        builder.AddComponentReferenceCapture(1, value => HelpModal = (HelpModal)value);
        builder.CloseComponent();

        builder.OpenComponent<ImportModal>(2);
        // Fixes the import to the AI data-serve type and passes both connection lists, the same
        // instances the page's dropdowns use.
        builder.AddComponentParameter(3, "DataServeTypeCodeId", Enums.DataServeType.AI.Id);
        builder.AddComponentParameter(4, "AIConnectionList", AIConnectionList);
        builder.AddComponentParameter(5, "DataConnectionList", ConnectionList);
        builder.AddComponentParameter(6, "OnImported", EventCallback.Factory.Create<ReportViewModel>(this, UploadReport));
        builder.AddComponentReferenceCapture(7, value => ImportModal = (ImportModal)value);
        builder.CloseComponent();

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "page-header");
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "page-header-content d-lg-flex");
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "d-flex");
        builder.OpenElement(14, "h4");
        builder.AddAttribute(15, "class", "page-title mb-0");
        builder.OpenElement(16, "span");
        builder.AddAttribute(17, "class", "fw-normal");
        builder.OpenElement(18, "b");
        builder.AddContent(19, A["AIReport"]);
        builder.CloseElement();
        builder.AddContent(20, " - ");
        builder.OpenElement(21, "i");
        builder.AddContent(22, A["AddEdit"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "content pt-0");
        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "row");
        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "col-xl-12");
        builder.OpenComponent<EditForm>(29);
        builder.AddComponentParameter(30, "Model", _selectedReport);
        builder.AddComponentParameter(31, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, Save));
        // The lambda returns BuildForm itself, so the form body is rebuilt on each render from the
        // current _selectedReport.
        builder.AddComponentParameter(32, "ChildContent", new RenderFragment<EditContext>(context => BuildForm));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Lays out the card: name, tags, description, the three connection and model dropdowns, the
    /// conditional table tree, the publish and permission checkboxes, the conditional user list,
    /// and the footer buttons. Sequence numbers run upward through the method, and sections inside
    /// if blocks keep their own numbers so diffing stays stable when they appear or disappear.
    /// </summary>
    private void BuildForm(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "card");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "card-body");
        // Validates the form's EditContext model before OnValidSubmit fires; Save then runs its
        // own validators on the rebuilt model.
        builder.OpenComponent<FluentValidationValidator>(4);
        builder.CloseComponent();
        builder.OpenComponent<ValidationSummary>(5);
        builder.CloseComponent();

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "form-group mb-3");
        builder.OpenElement(8, "label");
        builder.AddAttribute(9, "class", "form-label required");
        builder.AddContent(10, A["Name"]);
        builder.CloseElement();
        builder.OpenElement(11, "input");
        builder.AddAttribute(12, "type", "text");
        builder.AddAttribute(13, "autocomplete", "off");
        builder.AddAttribute(14, "class", "form-control");
        builder.AddAttribute(15, "value", BindConverter.FormatValue(_selectedReport.Name));
        // CreateBinder with SetUpdatesAttributeName reproduces @bind: the change event writes the
        // text into Name, and the current value is passed so the binder can compare against it.
        builder.AddAttribute(16, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => _selectedReport.Name = value, _selectedReport.Name));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "form-group mb-3");
        builder.OpenElement(19, "label");
        builder.AddAttribute(20, "class", "form-label");
        builder.AddContent(21, A["Tags"]);
        builder.OpenComponent<AddTag>(22);
        builder.AddComponentParameter(23, "OnInsertOrUpdated", EventCallback.Factory.Create<TagViewModel>(this, OnTagInserted));
        builder.CloseComponent();
        builder.CloseElement();
        // Multi-select dropdown; TValue is taken from the type of TagIds, and the selection is
        // written back through the setter lambda.
        AddDropDown(builder, 24, A["Tag"], true, TagList, "TagName", "Id",
            _selectedReport.TagIds, value => _selectedReport.TagIds = value, () => _selectedReport.TagIds);
        builder.CloseElement();

        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "form-group mb-3");
        builder.OpenElement(27, "label");
        builder.AddAttribute(28, "class", "form-label");
        builder.AddContent(29, A["Description"]);
        builder.CloseElement();
        builder.OpenElement(30, "textarea");
        builder.AddAttribute(31, "class", "form-control");
        builder.AddAttribute(32, "autocomplete", "off");
        builder.AddAttribute(33, "rows", "3");
        builder.AddAttribute(34, "value", BindConverter.FormatValue(_selectedReport.Description));
        builder.AddAttribute(35, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => _selectedReport.Description = value, _selectedReport.Description));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "class", "form-group mb-3");
        builder.OpenElement(38, "label");
        builder.AddAttribute(39, "class", "form-label required");
        builder.AddContent(40, A["DataConnection"]);
        builder.CloseElement();
        // Passing DataConnectionChanged as the change handler reloads the table tree whenever the
        // data connection is picked or cleared.
        AddDropDown(builder, 41, A["Choose"], false, ConnectionList, "Name", "Id",
            _selectedReport.AIReport.DataConnectionId, value => _selectedReport.AIReport.DataConnectionId = value,
            () => _selectedReport.AIReport.DataConnectionId, DataConnectionChanged);
        builder.CloseElement();

        builder.OpenElement(42, "div");
        builder.AddAttribute(43, "class", "form-group mb-3");
        builder.OpenElement(44, "label");
        builder.AddAttribute(45, "class", "form-label required");
        builder.AddContent(46, A["AIConnection"]);
        builder.CloseElement();
        // The lambda calls AIConnectionChanged with isRefresh true, so switching the AI connection
        // clears the chosen model before the new list loads.
        AddDropDown(builder, 47, A["Choose"], false, AIConnectionList, "Name", "Id",
            _selectedReport.AIReport.AIConnectionId, value => _selectedReport.AIReport.AIConnectionId = value,
            () => _selectedReport.AIReport.AIConnectionId, () => AIConnectionChanged(true));
        builder.CloseElement();

        builder.OpenElement(48, "div");
        builder.AddAttribute(49, "class", "form-group mb-3");
        builder.OpenElement(50, "label");
        builder.AddAttribute(51, "class", "form-label required");
        builder.AddContent(52, A["AIModel"]);
        builder.CloseElement();
        // No change handler is passed, so picking a model only stores its id; the table tree below
        // appears on the next render once AIModelId has a value.
        AddDropDown(builder, 53, A["Choose"], false, AIModelList, "Name", "Id",
            _selectedReport.AIReport.AIModelId, value => _selectedReport.AIReport.AIModelId = value,
            () => _selectedReport.AIReport.AIModelId);
        builder.CloseElement();

        // The tablelist wrapper exists whenever a data connection is chosen, but the tree inside
        // it only renders once a model is chosen too. DataConnectionChanged blocks this element by
        // id only in the second case.
        if (_selectedReport.AIReport.DataConnectionId.HasValue)
        {
            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "id", "tablelist");
            if (_selectedReport.AIReport.AIModelId.HasValue)
            {
                builder.OpenElement(56, "div");
                builder.AddAttribute(57, "class", "form-group mb-3");
                builder.OpenElement(58, "label");
                builder.AddAttribute(59, "class", "form-label required");
                builder.AddContent(60, A["Tables"]);
                builder.CloseElement();
                builder.OpenElement(61, "div");
                builder.AddAttribute(62, "class", "card");
                builder.OpenElement(63, "div");
                builder.AddAttribute(64, "class", "alert alert-warning alert-dismissible fade show");
                builder.AddMarkupContent(65, "<b><i class=\"ph ph-warning-circle me-2\"></i></b> ");
                builder.AddContent(66, A["AIReportSchemaLengthWarning"]);
                builder.AddMarkupContent(67, "<button type=\"button\" class=\"btn-close\" data-bs-dismiss=\"alert\"></button>");
                builder.CloseElement();
                builder.OpenElement(68, "div");
                builder.AddAttribute(69, "class", "card-body overflow-auto");
                builder.AddAttribute(70, "style", "max-height:500px;");
                builder.OpenComponent<RadzenTree>(71);
                builder.AddComponentParameter(72, "AllowCheckBoxes", true);
                builder.AddComponentParameter(73, "Style", "width: 100%; height: 300px");
                builder.AddComponentParameter(74, "Data", TableViews);
                // Two-way binding of the checked nodes; the callback only stores the set, and
                // names are pulled out of it later by TableSelectionChanged at Save time.
                builder.AddComponentParameter(75, "CheckedValues", _checkedTableViews);
                builder.AddComponentParameter(76, "CheckedValuesChanged", EventCallback.Factory.Create<IEnumerable<object>>(this, value =>
                {
                    _checkedTableViews = value;
                }));
                builder.AddComponentParameter(77, "ChildContent", new RenderFragment(BuildTreeLevels));
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.OpenElement(78, "div");
        builder.AddAttribute(79, "class", "form-group mb-3");
        builder.OpenElement(80, "label");
        builder.AddAttribute(81, "class", "form-check form-check-inline");
        builder.OpenElement(82, "input");
        builder.AddAttribute(83, "type", "checkbox");
        builder.AddAttribute(84, "class", "form-check-input");
        builder.AddAttribute(85, "checked", BindConverter.FormatValue(_selectedReport.IsPublished));
        builder.AddAttribute(86, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => _selectedReport.IsPublished = value, _selectedReport.IsPublished));
        builder.SetUpdatesAttributeName("checked");
        builder.CloseElement();
        builder.OpenElement(87, "span");
        builder.AddAttribute(88, "class", "form-check-label");
        builder.AddContent(89, A["IsPublished"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(90, "div");
        builder.AddAttribute(91, "class", "row row-sm");
        builder.OpenElement(92, "div");
        builder.AddAttribute(93, "class", "col-md-4");
        builder.OpenElement(94, "div");
        builder.AddAttribute(95, "class", "mb-3");
        builder.OpenElement(96, "label");
        builder.AddAttribute(97, "class", "form-check form-check-inline");
        builder.OpenElement(98, "input");
        builder.AddAttribute(99, "type", "checkbox");
        builder.AddAttribute(100, "class", "form-check-input");
        builder.AddAttribute(101, "checked", BindConverter.FormatValue(_selectedReport.AreAllUsersHavePermission));
        builder.AddAttribute(102, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => _selectedReport.AreAllUsersHavePermission = value, _selectedReport.AreAllUsersHavePermission));
        builder.SetUpdatesAttributeName("checked");
        builder.CloseElement();
        builder.OpenElement(103, "span");
        builder.AddAttribute(104, "class", "form-check-label");
        builder.AddContent(105, A["AreAllUsersHavePermission"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The authorized user list shows only when not all users have permission; hiding it leaves
        // any UserIds already in the model unchanged.
        if (!_selectedReport.AreAllUsersHavePermission)
        {
            builder.OpenElement(106, "div");
            builder.AddAttribute(107, "class", "col-md-8");
            builder.OpenElement(108, "div");
            builder.AddAttribute(109, "class", "mb-3");
            builder.OpenElement(110, "label");
            builder.AddAttribute(111, "class", "form-label");
            builder.AddContent(112, A["AuthorizedUsers"]);
            builder.CloseElement();
            AddDropDown(builder, 113, A["Choose"], true, Users, "NameSurname", "Id",
                _selectedReport.UserIds, value => _selectedReport.UserIds = value, () => _selectedReport.UserIds);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(114, "div");
        builder.AddAttribute(115, "class", "card-footer text-end");
        // The try link appears only for a report that has an id and opens the askAI page for that
        // id in a new tab.
        if (!string.IsNullOrEmpty(ReportId))
        {
            builder.OpenElement(116, "a");
            builder.AddAttribute(117, "href", "/askAI/" + ReportId);
            builder.AddAttribute(118, "target", "_blank");
            builder.AddAttribute(119, "class", "btn btn-light me-2");
            builder.AddContent(120, A["TryIt"]);
            builder.CloseElement();
        }
        builder.OpenElement(121, "button");
        builder.AddAttribute(122, "type", "button");
        builder.AddAttribute(123, "class", "btn btn-light me-1");
        // Plain browser navigation rather than a Blazor handler, so nothing is saved and the model
        // is not reset.
        builder.AddAttribute(124, "onclick", "history.back()");
        builder.AddContent(125, A["Cancel"]);
        builder.CloseElement();
        // Submitting goes through the EditForm, which calls Save only when the FluentValidation
        // check on the EditContext passes.
        builder.OpenElement(126, "input");
        builder.AddAttribute(127, "type", "submit");
        builder.AddAttribute(128, "class", "btn btn-primary");
        builder.AddAttribute(129, "value", A["Save"]);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Radzen tree levels are matched by depth. The first binds TableView nodes, showing TABLE_TYPE
    /// with TABLES as children and always expanded; the second binds TableItem nodes by Name and
    /// marks them as having no children.
    /// </summary>
    private void BuildTreeLevels(RenderTreeBuilder builder)
    {
        builder.OpenComponent<RadzenTreeLevel>(0);
        builder.AddComponentParameter(1, "TextProperty", "TABLE_TYPE");
        builder.AddComponentParameter(2, "ChildrenProperty", "TABLES");
        builder.AddComponentParameter(3, "Expanded", new Func<object, bool>(item => true));
        builder.CloseComponent();
        builder.OpenComponent<RadzenTreeLevel>(4);
        builder.AddComponentParameter(5, "TextProperty", "Name");
        builder.AddComponentParameter(6, "HasChildren", new Func<object, bool>(item => false));
        builder.CloseComponent();
    }

    /// <summary>
    /// Wraps one RadzenDropDown in a region so its inner sequence numbers 0 to 13 cannot clash with
    /// the caller's; the caller's sequence numbers the region itself. TValue comes from the value
    /// argument, so a nullable id yields a nullable dropdown and a collection of ids yields a
    /// multi-select. The optional change handler is only wired when given.
    /// </summary>
    private void AddDropDown<TValue>(RenderTreeBuilder builder, int sequence, string placeholder, bool multiple,
        IEnumerable data, string textProperty, string valueProperty, TValue value, Action<TValue> valueChanged,
        Expression<Func<TValue>> valueExpression, Func<Task> change = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<RadzenDropDown<TValue>>(0);
        builder.AddComponentParameter(1, "Placeholder", placeholder);
        builder.AddComponentParameter(2, "AllowClear", true);
        builder.AddComponentParameter(3, "AllowFiltering", true);
        builder.AddComponentParameter(4, "FilterCaseSensitivity", FilterCaseSensitivity.CaseInsensitive);
        builder.AddComponentParameter(5, "Multiple", multiple);
        builder.AddComponentParameter(6, "Data", data);
        builder.AddComponentParameter(7, "TextProperty", textProperty);
        builder.AddComponentParameter(8, "ValueProperty", valueProperty);
        builder.AddComponentParameter(9, "Style", "width:100%;");
        if (change != null)
        {
            // The Func<Task> overload drops the event argument, so handlers read the new value
            // from the model, not from the event.
            builder.AddComponentParameter(10, "Change", EventCallback.Factory.Create<object>(this, change));
        }
        builder.AddComponentParameter(11, "Value", value);
        builder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<TValue>(this, valueChanged));
        builder.AddComponentParameter(13, "ValueExpression", valueExpression);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Non-admins leave at once. Otherwise the connection, user and tag lists load before
    /// FillReport, because FillReport calls the change handlers, which search ConnectionList and
    /// AIConnectionList.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // The claim is compared with true.ToString(), which is "True". On a mismatch a forced
        // reload goes to askAI and nothing else loads.
        if (!IdentityHandler.IsHaveAFeature(Constants.IsTenantAdmin, true.ToString()))
        {
            NavigationManager.NavigateTo("askAI", true);
            return;
        }

        // One fetch, split by source type. Connections of any other source type land in neither
        // list.
        var connectionList = await ConnectionService.GetList();

        ConnectionList = connectionList.Where(x =>
                x.ConnectionSourceTypeCodeId == Enums.ConnectionSourceType.Database.Id)
            .ToList();

        AIConnectionList = connectionList.Where(x => x.ConnectionSourceTypeCodeId == Enums.ConnectionSourceType.AI.Id)
            .ToList();

        Users = await UserService.GetList<UserViewModel>();
        TagList = await TagService.GetList();
        // Cultures comes from ReportParameterService without awaiting and is not bound by the
        // shown layout.
        Cultures = ReportParameterService.GetCultures();

        await FillReport();
    }

    /// <summary>
    /// Blocks the whole page while the model list reloads. isRefresh true, used by the dropdown,
    /// drops the chosen model. FillReport and UploadReport pass false so a loaded or imported model
    /// id survives the reload.
    /// </summary>
    private async Task AIConnectionChanged(bool isRefresh = true)
    {
        await JSRuntime.InvokeVoidAsync("BlockUI.block");

        if (isRefresh)
        {
            _selectedReport.AIReport.AIModelId = null;
        }

        var connection = AIConnectionList.FirstOrDefault(x => x.Id == _selectedReport.AIReport.AIConnectionId);
        // A cleared connection empties the model list without a lookup.
        AIModelList = connection == null
            ? new List<StandartDropdownViewModel>()
            : await AIReportService.GetModelList<StandartDropdownViewModel>(connection.ConnectionSourceCodeId
            .Value);

        await JSRuntime.InvokeVoidAsync("BlockUI.unblock");
    }

    /// <summary>
    /// With no data connection it empties the tree and returns. Otherwise it fetches the full
    /// connection, reads table and view names, rebuilds both root nodes, and re-checks names saved
    /// in the report's Tables and Views JSON.
    /// </summary>
    private async Task DataConnectionChanged()
    {
        if (_selectedReport.AIReport == null || _selectedReport.AIReport.DataConnectionId == null)
        {
            TableViews.Clear();
            StateHasChanged();
            return;
        }

        // When a model is chosen the tree is visible inside tablelist, so only that area is
        // blocked; otherwise the whole page is.
        if (_selectedReport.AIReport.AIModelId != null)
        {
            await JSRuntime.InvokeVoidAsync("BlockUI.block", "tablelist");
        }
        else
        {
            await JSRuntime.InvokeVoidAsync("BlockUI.block");
        }

        var connection = ConnectionList.FirstOrDefault(x => x.Id == _selectedReport.AIReport.DataConnectionId);
        // The full connection model is fetched by id, because its ConnectionString and
        // DatabaseName are needed for reading the schema.
        var dataConnectionModel = await ConnectionService.Get(connection.Id!.Value);
        // A new list rather than Clear, so the tree receives a new Data reference.
        TableViews = new List<TableView>();
        var tableNames = await DatabaseReader.ReadTables(dataConnectionModel.ConnectionSourceCodeId!.Value,
            dataConnectionModel.ConnectionModel.ConnectionString,
            dataConnectionModel.ConnectionModel.DatabaseName);

        var viewNames = await DatabaseReader.ReadViews(dataConnectionModel.ConnectionSourceCodeId!.Value,
            dataConnectionModel.ConnectionModel.ConnectionString,
            dataConnectionModel.ConnectionModel.DatabaseName);

        // Names are trimmed before use, and the saved names below are compared exactly against
        // these trimmed values.
        TableViews.Add(new TableView()
            { TABLE_TYPE = "Tables", TABLES = tableNames.Select(x => new TableItem() { Name = x.Trim(), Type = "Table" }).ToList() });
        TableViews.Add(new TableView()
            { TABLE_TYPE = "Views", TABLES = viewNames.Select(x => new TableItem() { Name = x.Trim(), Type = "View" }).ToList() });
        var newCheckedTableViews = new List<TableItem>();

        // Tables holds a JSON string array. For example, saved ["Orders","Old"] against database
        // tables Orders and Customers checks only Orders. A name missing from the database is
        // dropped, so it is also absent from SelectedTables after the next Save.
        if (!string.IsNullOrEmpty(_selectedReport.AIReport.Tables))
        {
            var tables = JsonSerializer.Deserialize<List<string>>(_selectedReport.AIReport.Tables);
            foreach (var table in tables)
            {
                // Any followed by First adds the very TableItem held in TableViews, not a new one
                // with the same name.
                if (TableViews[0].TABLES.Any(x => x.Name == table))
                {
                    newCheckedTableViews.Add(TableViews[0].TABLES.First(x => x.Name == table));
                }
            }
        }

        if (!string.IsNullOrEmpty(_selectedReport.AIReport.Views))
        {
            var tables = JsonSerializer.Deserialize<List<string>>(_selectedReport.AIReport.Views);
            foreach (var table in tables)
            {
                // Same matching for views, against the Views root at index 1.
                if (TableViews[1].TABLES.Any(x => x.Name == table))
                {
                    newCheckedTableViews.Add(TableViews[1].TABLES.First(x => x.Name == table));
                }
            }
        }
        // Replaces the whole checked set, so checks left from a previously chosen connection do
        // not carry over.
        _checkedTableViews = newCheckedTableViews;

        StateHasChanged();

        // Unblocks the same target it blocked, because this method does not change AIModelId in
        // between.
        if (_selectedReport.AIReport.AIModelId != null)
        {
            await JSRuntime.InvokeVoidAsync("BlockUI.unblock", "tablelist");
        }
        else
        {
            await JSRuntime.InvokeVoidAsync("BlockUI.unblock");
        }
    }

    /// <summary>
    /// A blank ReportId starts a new AI report. Otherwise the report is loaded; on success the
    /// table tree is built before the model list reloads with isRefresh false, keeping the saved
    /// model. On failure the service message is shown as a toast and a forced reload goes to the
    /// root page.
    /// </summary>
    private async Task FillReport()
    {
        if (string.IsNullOrWhiteSpace(ReportId))
        {
            // A new report also gets the AI data-serve type, which the field's initial value does
            // not set.
            _selectedReport = new ReportViewModel()
            {
                AIReport = new AIReportViewModel(),
                DataServeTypeCodeId = Enums.DataServeType.AI.Id
            };
        }
        else
        {
            var result = await ReportService.GetReport(Guid.Parse(ReportId), true);

            if (result.Status == ServiceResultStatusEnum.OK)
            {
                _selectedReport = result.Result;
                await DataConnectionChanged();
                await AIConnectionChanged(false);
            }
            else
            {
                ToastService.ShowError(result.Message);
                NavigationManager.NavigateTo("/", true);
            }
        }
    }

    private async Task UploadReport(ReportViewModel vm)
    {
        // An imported report replaces the current model, its saved tables are applied to the
        // tree, and its AI connection's models are listed.
        _selectedReport = vm;
        await DataConnectionChanged();
        await AIConnectionChanged(false);
    }

    /// <summary>
    /// Blocks the page, rebuilds the selections and prompt, then validates the report and its
    /// AIReport in turn and saves only if both pass. Each failing branch shows a toast and
    /// unblocks; the success branch leaves the page blocked, since a forced reload follows.
    /// </summary>
    private async Task Save()
    {
        await JSRuntime.InvokeVoidAsync("BlockUI.block");

        // Runs before validation, so the validated and saved model carries the current tree
        // selection and the fresh prompt.
        await TableSelectionChanged();

        var validator = new ReportViewModelValidator();
        var result = await validator.ValidateAsync(_selectedReport);
        if (result.IsValid)
        {
            var aiReportValidator = new AIReportViewModelValidator();
            var aiReportResult = await aiReportValidator.ValidateAsync(_selectedReport.AIReport);
            if (aiReportResult.IsValid)
            {
                var saveResult = await ReportService.Save(_selectedReport);

                if (saveResult.Status == ServiceResultStatusEnum.OK)
                {
                    // A forced reload to the AI report list, so no unblock is needed on this path.
                    NavigationManager.NavigateTo($"/rpt/{Enums.DataServeType.AI.Id}", true);
                }
                else
                {
                    ToastService.ShowError(saveResult.Message);
                    await JSRuntime.InvokeVoidAsync("BlockUI.unblock");
                }
            }
            else
            {
                ToastService.ShowError(A["PleaseFillAllRequiredFields"]);
                await JSRuntime.InvokeVoidAsync("BlockUI.unblock");
            }
        }
        else
        {
            ToastService.ShowError(A["PleaseFillAllRequiredFields"]);
            await JSRuntime.InvokeVoidAsync("BlockUI.unblock");
        }
    }

    /// <summary>
    /// Splits the checked tree items into table and view names, then builds the prompt from the
    /// data connection, those names and the chosen model's PromptTemplate. For example, checked
    /// {Tables root, Orders as Table, SalesView as View} gives SelectedTables ["Orders"] and
    /// SelectedViews ["SalesView"]; the root is skipped.
    /// </summary>
    private async Task TableSelectionChanged()
    {
        // The runtime type name check screens out checked TableView roots before the casts to
        // TableItem.
        _selectedReport.AIReport.SelectedTables =
            _checkedTableViews.Where(x => x.GetType().Name == "TableItem" && ((TableItem)x).Type == "Table").Select(x => ((TableItem)x).Name).ToList();
        _selectedReport.AIReport.SelectedViews =
            _checkedTableViews.Where(x => x.GetType().Name == "TableItem" && ((TableItem)x).Type == "View").Select(x => ((TableItem)x).Name).ToList();

        // With nothing selected, or with the data connection, the AI connection or the model not
        // chosen, the prompt is cleared and TokenCount set to 0, and no connection lookups or
        // prompt generation happen; the validators then answer for the missing choices.
        if (((_selectedReport.AIReport.SelectedTables == null || !_selectedReport.AIReport.SelectedTables.Any())
            && (_selectedReport.AIReport.SelectedViews == null || !_selectedReport.AIReport.SelectedViews.Any()))
            || _selectedReport.AIReport.DataConnectionId == null || _selectedReport.AIReport.AIConnectionId == null
            || _selectedReport.AIReport.AIModelId == null)
        {
            _selectedReport.AIReport.Prompt = null;
            _selectedReport.AIReport.TokenCount = 0;
            return;
        }

        // Blocks only the element with id tokenCount while the connection and model lookups and
        // prompt generation run.
        await JSRuntime.InvokeVoidAsync("BlockUI.block", "tokenCount");
        var dataConnection = ConnectionList.FirstOrDefault(x => x.Id == _selectedReport.AIReport.DataConnectionId);
        var dataConnectionModel = await ConnectionService.Get(dataConnection.Id!.Value);
        var aiConnection = AIConnectionList.FirstOrDefault(x => x.Id == _selectedReport.AIReport.AIConnectionId);
        var aiConnectionModel = await ConnectionService.Get(aiConnection.Id!.Value);
        // The model is fetched here for its PromptTemplate, which shapes the generated prompt.
        var aiModel = await AIReportService.GetModel(_selectedReport.AIReport.AIModelId!.Value);
        // An OpenAI source id selects OpenAIService; any other source id selects GoogleAIService.
        var aiService = aiConnection.ConnectionSourceCodeId == Enums.ConnectionSource.OpenAI.Id
            ? (IAIService)new OpenAIService(BridatecLogger, IdentityHandler)
            : (IAIService)new GoogleAIService(BridatecLogger, IdentityHandler);

        // The prompt is regenerated on every Save, replacing whatever the loaded report held.
        _selectedReport.AIReport.Prompt =
            await PromptGenerator.GeneratePrePrompt(dataConnectionModel, _selectedReport.AIReport.SelectedTables.ToList(),
                _selectedReport.AIReport.SelectedViews.ToList(), aiModel.PromptTemplate);

        await JSRuntime.InvokeVoidAsync("BlockUI.unblock", "tokenCount");
    }

    /// <summary>
    /// Appends the tag created by AddTag to the local list so the tag dropdown shows it without
    /// reloading; the tag is not added to the report's TagIds.
    /// </summary>
    private void OnTagInserted(TagViewModel vm)
    {
        TagList.Add(vm);
        StateHasChanged();
    }

    #endregion
}
