/*
 * Builds, in code rather than Razor markup, the page for creating or editing a report that is
 * delivered by email. The form covers name, tags, description, data connection, culture, result
 * formats, cron schedule, total columns, authorized users, and a "send separately" flag that
 * unlocks per-recipient external parameters. On initialization the report is loaded from the route
 * id, or created blank, and the lookup lists are fetched. The SQL query lives only in the Monaco
 * editor while the page is open: OnAfterRenderAsync pushes the stored query into the editor once,
 * and Run and Save copy the editor text back into EmailReport.Query before using it. Parameters
 * are edited in a modal that binds directly to objects inside the report's ReportParameters list,
 * and Save validates the report and its email part before calling the report service.
 */
using Bridatec.Common.ServiceResult;
using Bridatec.Data;
using Bridatec.Data.Enums;
using Bridatec.Data.Pocos;
using Bridatec.Data.ViewModels;
using Bridatec.Pages.Components;
using Bridatec.Resources;
using Bridatec.Services;
using Bridatec.Utils;
using Bridatec.Utils.Identity;
using BlazorMonaco.Editor;
using Blazored.FluentValidation;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using System.Dynamic;
using System.Globalization;
using System.Linq.Expressions;
using Navigations = Syncfusion.Blazor.Navigations;

namespace Bridatec.Pages
{
    /// <summary>
    /// Both routes resolve to this page. Without a ReportId a blank email report is created; with
    /// one, FillReport tries to load that report.
    /// </summary>
    [Authorize]
    [Route("/reportdesigneremail")]
    [Route("/reportdesigneremail/{ReportId}")]
    public class ReportDesignerEmail : ComponentBase
    {
        #region Inject
        [Inject] IStringLocalizer<Resources.App> A { get; set; }
        [Inject] IStringLocalizer<Resources.Pages.ReportDesigner> L { get; set; }
        [Inject] NavigationManager NavigationManager { get; set; }
        /// <summary>
        /// Only DaysToStoreShare is read from the settings, as a gate in OnInitializedAsync.
        /// </summary>
        [Inject] IOptions<AppSettings> options { get; set; }
        /// <summary>
        /// Used once, in OnInitializedAsync, to require the tenant-admin feature before anything is
        /// loaded.
        /// </summary>
        [Inject] IIdentityHandler IdentityHandler { get; set; }
        [Inject] ICultureHandler CultureHandler { get; set; }
        [Inject] ITagService TagService { get; set; }
        [Inject] IConnectionService ConnectionService { get; set; }
        [Inject] IReportParameterService ReportParameterService { get; set; }
        [Inject] IUserService UserService { get; set; }
        [Inject] IToastService ToastService { get; set; }
        [Inject] IUserDefinedReportService UserDefinedReportService { get; set; }
        [Inject] IEmailReportService EmailReportService { get; set; }
        [Inject] IQueryService QueryService { get; set; }
        [Inject] IReportService ReportService { get; set; }
        [Inject] IJSRuntime JSRuntime { get; set; }
        #endregion

        /// <summary>
        /// Arrives as raw route text. FillReport parses it as a GUID, and text that does not parse
        /// is reported the same way as a report the service could not find.
        /// </summary>
        [Parameter] public string ReportId { get; set; }

        /// <summary>
        /// The single model that every main form field, the parameter list and the query binds to.
        /// FillReport and UploadReport replace the whole object rather than copying into it, so
        /// nothing else should hold on to an old reference.
        /// </summary>
        ReportViewModel _selectedReport = new ReportViewModel();

        /// <summary>
        /// These three lists start empty so the render loops over them have something to enumerate
        /// before OnInitializedAsync has filled them.
        /// </summary>
        List<ConnectionViewModel> ConnectionList { get; set; } = new List<ConnectionViewModel>();
        List<TagViewModel> TagList { get; set; } = new List<TagViewModel>();
        List<UserParameterViewModel> UserParameters { get; set; } = new List<UserParameterViewModel>();

        List<UserViewModel> Users { get; set; }
        CultureInfo[] Cultures { get; set; }

        /// <summary>
        /// These component references are assigned by AddComponentReferenceCapture during
        /// rendering. They are null until the first render has run, which is fine for the handlers
        /// that use them because those handlers are only reachable from rendered buttons.
        /// </summary>
        Modal ParameterModal { get; set; }
        Modal NumberFormatsModal { get; set; }
        HelpModal HelpModal { get; set; }
        ImportModal ImportModal { get; set; }
        /// <summary>
        /// The parameter the modal form is editing. For a parameter that is being added, this
        /// object is already in _selectedReport.ReportParameters, so edits show up in the
        /// parameters card immediately.
        /// </summary>
        ReportParameterViewModel _selectedReportParameter = new ReportParameterViewModel();

        /// <summary>
        /// Preview grid that GenerateReport fills with the query result.
        /// </summary>
        private Table _table;
        /// <summary>
        /// Set once the stored query has been written into the editor, so later renders do not
        /// overwrite what the user typed. FillReport clears it again after loading a report.
        /// </summary>
        private bool _isEditorLoaded = false;
        private bool _isLoading = false;
        /// <summary>
        /// While the page is open, the query text is held here rather than on the model. Save and
        /// GenerateReport read it back with GetValue.
        /// </summary>
        private StandaloneCodeEditor _monacoEditor;

        #region Layout

        /// <summary>
        /// The sequence numbers are hard-coded constants tied to each source position, which lets
        /// Blazor's diff match output between renders. A new element needs its own unused number,
        /// and every Open call must have a matching Close. Numbers inside loops repeat on each
        /// iteration, and that is expected. The rendering order is: the parameter modal, the
        /// number-format modal, the help and import modals, the header, the import button, the main
        /// field card, the conditional parameters card, the query card, and finally Cancel and
        /// Save.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Modal>(0);
            builder.AddAttribute(1, "Id", "mdReportParameter");
            // Title and Body are passed as RenderFragments, so they are evaluated whenever the
            // Modal renders and always reflect the current field values.
            builder.AddAttribute(2, "Title", (RenderFragment)(title =>
            {
                title.AddContent(3, L["ParameterTitle"].Value);
                // A non-breaking space keeps a visible gap between the title text and the
                // emphasized add/edit suffix.
                title.AddContent(4, "\u00A0");
                title.OpenElement(5, "em");
                title.AddContent(6, A["AddEdit"].Value);
                title.CloseElement();
            }));
            builder.AddAttribute(7, "Body", (RenderFragment)(body =>
            {
                // The form's model is the shared _selectedReportParameter. OnValidSubmit calls
                // SaveParameter only after the FluentValidation rules for that model pass; if they
                // fail, the ValidationSummary lists the errors instead.
                body.OpenComponent<EditForm>(8);
                body.AddAttribute(9, "Model", _selectedReportParameter);
                body.AddAttribute(10, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, SaveParameter));
                // The EditContext argument is not used. Each field binds straight to
                // _selectedReportParameter.
                body.AddAttribute(11, "ChildContent", (RenderFragment<EditContext>)(context => form =>
                {
                    form.OpenComponent<FluentValidationValidator>(12);
                    form.CloseComponent();
                    form.OpenComponent<ValidationSummary>(14);
                    form.CloseComponent();

                    form.OpenElement(16, "div");
                    form.AddAttribute(17, "class", "form-group mb-3");
                    form.OpenElement(18, "label");
                    form.AddAttribute(19, "class", "form-label required");
                    form.AddContent(20, A["Name"].Value);
                    form.CloseElement();
                    form.OpenComponent<InputText>(22);
                    form.AddAttribute(23, "autocomplete", "off");
                    form.AddAttribute(24, "class", "form-control");
                    // This Value, ValueChanged and ValueExpression triple is the expanded form of
                    // @bind-Value. ValueExpression tells the EditContext which property the field
                    // is, so validation messages attach to it.
                    form.AddAttribute(25, "Value", _selectedReportParameter.Name);
                    form.AddAttribute(26, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _selectedReportParameter.Name = value));
                    form.AddAttribute(27, "ValueExpression", (Expression<Func<string>>)(() => _selectedReportParameter.Name));
                    form.CloseComponent();
                    form.CloseElement();

                    form.OpenElement(29, "div");
                    form.AddAttribute(30, "class", "form-group mb-3");
                    form.OpenElement(31, "label");
                    form.AddAttribute(32, "class", "form-label required");
                    form.AddContent(33, A["ParameterProgrammaticName"].Value);
                    form.CloseElement();
                    form.OpenComponent<InputText>(35);
                    form.AddAttribute(36, "autocomplete", "off");
                    form.AddAttribute(37, "class", "form-control");
                    form.AddAttribute(38, "Value", _selectedReportParameter.ProgrammaticName);
                    form.AddAttribute(39, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _selectedReportParameter.ProgrammaticName = value));
                    form.AddAttribute(40, "ValueExpression", (Expression<Func<string>>)(() => _selectedReportParameter.ProgrammaticName));
                    form.CloseComponent();
                    form.CloseElement();

                    form.OpenElement(42, "div");
                    form.AddAttribute(43, "class", "form-group mb-3");
                    form.OpenElement(44, "label");
                    form.AddAttribute(45, "class", "form-label required");
                    form.AddContent(46, A["UserParameters"].Value);
                    form.CloseElement();
                    // The user-parameter choice is a nullable GUID. The "Choose" option has an
                    // empty value, which the Guid? select reads as null, meaning no user parameter
                    // is linked.
                    form.OpenComponent<InputSelect<Guid?>>(48);
                    form.AddAttribute(49, "class", "form-select");
                    form.AddAttribute(50, "Value", _selectedReportParameter.UserParameterId);
                    form.AddAttribute(51, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => _selectedReportParameter.UserParameterId = value));
                    form.AddAttribute(52, "ValueExpression", (Expression<Func<Guid?>>)(() => _selectedReportParameter.UserParameterId));
                    form.AddAttribute(53, "ChildContent", (RenderFragment)(choices =>
                    {
                        choices.OpenElement(54, "option");
                        choices.AddAttribute(55, "value");
                        choices.AddContent(56, A["Choose"].Value);
                        choices.CloseElement();
                        // One option is rendered per loaded user parameter, with the option value
                        // set to its Id. If UserParameters is empty, only "Choose" remains.
                        foreach (var userParameter in UserParameters)
                        {
                            choices.OpenElement(57, "option");
                            choices.AddAttribute(58, "value", userParameter.Id);
                            choices.AddContent(59, userParameter.Name);
                            choices.CloseElement();
                        }
                    }));
                    form.CloseComponent();
                    form.CloseElement();

                    form.OpenElement(61, "div");
                    form.AddAttribute(62, "class", "form-group mb-3");
                    form.OpenElement(63, "label");
                    form.AddAttribute(64, "class", "form-label required");
                    form.AddContent(65, A["DataType"].Value);
                    form.CloseElement();
                    // The data type is also stored as a nullable GUID. The option values are the
                    // Ids of the four DataType enum entries, written as strings.
                    form.OpenComponent<InputSelect<Guid?>>(67);
                    form.AddAttribute(68, "class", "form-select");
                    form.AddAttribute(69, "Value", _selectedReportParameter.DataTypeCodeId);
                    form.AddAttribute(70, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => _selectedReportParameter.DataTypeCodeId = value));
                    form.AddAttribute(71, "ValueExpression", (Expression<Func<Guid?>>)(() => _selectedReportParameter.DataTypeCodeId));
                    form.AddAttribute(72, "ChildContent", (RenderFragment)(choices =>
                    {
                        choices.OpenElement(73, "option");
                        choices.AddAttribute(74, "value");
                        choices.AddContent(75, A["Choose"].Value);
                        choices.CloseElement();
                        choices.OpenElement(77, "option");
                        choices.AddAttribute(78, "value", Data.Enums.Enums.DataType.String.Id.ToString());
                        choices.AddContent(79, A["String"].Value);
                        choices.CloseElement();
                        choices.OpenElement(81, "option");
                        choices.AddAttribute(82, "value", Data.Enums.Enums.DataType.Integer.Id.ToString());
                        choices.AddContent(83, A["Integer"].Value);
                        choices.CloseElement();
                        choices.OpenElement(85, "option");
                        choices.AddAttribute(86, "value", Data.Enums.Enums.DataType.Decimal.Id.ToString());
                        choices.AddContent(87, A["Decimal"].Value);
                        choices.CloseElement();
                        choices.OpenElement(89, "option");
                        choices.AddAttribute(90, "value", Data.Enums.Enums.DataType.Datetime.Id.ToString());
                        choices.AddContent(91, A["Datetime"].Value);
                        choices.CloseElement();
                    }));
                    form.CloseComponent();
                    form.OpenElement(93, "small");
                    form.AddAttribute(94, "class", "form-text text-muted");
                    form.AddContent(95, A["DataTypeDescription"].Value);
                    form.CloseElement();
                    form.CloseElement();

                    form.OpenElement(97, "div");
                    form.AddAttribute(98, "class", "form-footer");
                    form.OpenElement(99, "div");
                    form.AddAttribute(100, "class", "btn-list float-end");
                    form.OpenElement(101, "button");
                    form.AddAttribute(102, "type", "button");
                    form.AddAttribute(103, "class", "btn btn-secondary");
                    form.AddAttribute(104, "data-dismiss", "modal");
                    form.AddAttribute(105, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseParameterModal));
                    form.AddContent(106, A["Cancel"].Value);
                    form.CloseElement();
                    // Delete is offered only for existing parameters. A parameter being added is
                    // taken back out of the list by Cancel instead.
                    if (!_selectedReportParameter.IsNew)
                    {
                        form.OpenElement(107, "button");
                        form.AddAttribute(108, "class", "btn btn-danger");
                        form.AddAttribute(109, "type", "button");
                        form.AddAttribute(110, "data-loading-text", A["Loading"].Value);
                        // The lambda reads the field when it is clicked, not when it is rendered,
                        // so it deletes whichever parameter the modal currently shows.
                        form.AddAttribute(111, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteParameter(_selectedReportParameter)));
                        form.AddContent(112, A["Delete"].Value);
                        form.CloseElement();
                    }
                    // A submit input rather than a button with a handler, so that clicking Save
                    // goes through EditForm validation before SaveParameter runs.
                    form.OpenElement(113, "input");
                    form.AddAttribute(114, "type", "submit");
                    form.AddAttribute(115, "class", "btn btn-primary");
                    form.AddAttribute(116, "value", A["Save"].Value);
                    form.CloseElement();
                    form.CloseElement();
                    form.CloseElement();
                }));
                body.CloseComponent();
            }));
            // The reference capture comes after all of the component's attributes and before
            // CloseComponent. Blazor requires attributes to come first.
            builder.AddComponentReferenceCapture(117, component => ParameterModal = (Modal)component);
            builder.CloseComponent();

            // A help modal with static content that explains the number-format strings accepted by
            // the Result Number Format field.
            builder.OpenComponent<Modal>(119);
            builder.AddAttribute(120, "Id", "mdNumberFormats");
            builder.AddAttribute(121, "Title", (RenderFragment)(title =>
            {
                title.AddContent(122, A["NumberFormats"].Value);
            }));
            builder.AddAttribute(123, "Body", (RenderFragment)(body =>
            {
                body.OpenElement(124, "dl");
                body.AddAttribute(125, "class", "row");
                // Each entry pairs a format pattern with a sample output for 1727.82. For example,
                // "0" rounds to 1727 and "0.0" keeps one decimal, giving 1727.8.
                body.AddMarkupContent(126, "<dt class=\"col-3\"><code>0</code></dt>");
                body.OpenElement(127, "dd");
                body.AddAttribute(128, "class", "col-9");
                body.AddContent(129, A["Integer"].Value);
                body.AddContent(130, " (");
                body.AddMarkupContent(131, "<code>1727</code>)");
                body.CloseElement();
                body.AddMarkupContent(133, "<dt class=\"col-3\"><code>#</code></dt>");
                body.OpenElement(134, "dd");
                body.AddAttribute(135, "class", "col-9");
                body.AddContent(136, L["IntegerWithoutZero"].Value);
                body.CloseElement();
                body.AddMarkupContent(138, "<dt class=\"col-3\"><code>0.0</code></dt>");
                body.OpenElement(139, "dd");
                body.AddAttribute(140, "class", "col-9");
                body.AddContent(141, L["NumberWithOneDecimalPlace"].Value);
                body.AddContent(142, " (");
                body.AddMarkupContent(143, "<code>1727.8</code>)");
                body.CloseElement();
                body.AddMarkupContent(145, "<dt class=\"col-3\"><code>0.00</code></dt>");
                body.OpenElement(146, "dd");
                body.AddAttribute(147, "class", "col-9");
                body.AddContent(148, L["NumberWithTwoDecimalPlace"].Value);
                body.AddContent(149, " (");
                body.AddMarkupContent(150, "<code>1727.82</code>)");
                body.CloseElement();
                // "#,##0.00" groups the digits in threes and always prints two decimals, so
                // 1727.82 becomes 1,727.82. The next entry adds a euro sign in front of the same
                // pattern.
                body.AddMarkupContent(152, "<dt class=\"col-3\"><code>#,##0.00</code></dt>");
                body.OpenElement(153, "dd");
                body.AddAttribute(154, "class", "col-9");
                body.AddContent(155, L["NumberWithTwoDecimalPlaceThousandSeperator"].Value);
                body.AddContent(156, " (");
                body.AddMarkupContent(157, "<code>1,727.82</code>)");
                body.CloseElement();
                body.AddMarkupContent(159, "<dt class=\"col-3\"><code>€#,##0.00</code></dt>");
                body.OpenElement(160, "dd");
                body.AddAttribute(161, "class", "col-9");
                body.AddContent(162, L["NumberWithTwoDecimalPlaceThousandSeperatorMoneySymbol"].Value);
                body.AddContent(163, " (");
                body.AddMarkupContent(164, "<code>€1,727.82</code>)");
                body.CloseElement();
                // The percentage pattern multiplies by 100, so a stored 0.17 is shown as 17%, as
                // the inline text explains.
                body.AddMarkupContent(166, "<dt class=\"col-3\"><code>0%</code></dt>");
                body.OpenElement(167, "dd");
                body.AddAttribute(168, "class", "col-9");
                body.AddContent(169, L["Percentage"].Value);
                body.AddContent(170, " (1 = 100%, 0.01 = 1%) (");
                body.AddMarkupContent(171, "<code>17%</code>)");
                body.CloseElement();
                body.CloseElement();
            }));
            builder.AddAttribute(172, "Footer", (RenderFragment)(footer =>
            {
                footer.OpenElement(173, "button");
                footer.AddAttribute(174, "type", "button");
                footer.AddAttribute(175, "class", "btn btn-white");
                // Closes the modal directly through the captured reference. This modal has no
                // state of its own to reset.
                footer.AddAttribute(176, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NumberFormatsModal.Close()));
                footer.AddContent(177, A["Close"].Value);
                footer.CloseElement();
            }));
            builder.AddComponentReferenceCapture(178, component => NumberFormatsModal = (Modal)component);
            builder.CloseComponent();

            builder.OpenComponent<HelpModal>(180);
            builder.AddComponentReferenceCapture(181, component => HelpModal = (HelpModal)component);
            builder.CloseComponent();

            // The import dialog is limited to the email data-serve type and receives the current
            // connection list. A successful import hands the resulting ReportViewModel to
            // UploadReport.
            builder.OpenComponent<ImportModal>(183);
            builder.AddAttribute(184, "DataServeTypeCodeId", Data.Enums.Enums.DataServeType.Email.Id);
            // The current list object is passed on each render. Because OnInitializedAsync
            // replaces ConnectionList, the dialog receives the loaded list on the next render.
            builder.AddAttribute(185, "DataConnectionList", ConnectionList);
            builder.AddAttribute(186, "OnImported", EventCallback.Factory.Create<ReportViewModel>(this, UploadReport));
            builder.AddComponentReferenceCapture(187, component => ImportModal = (ImportModal)component);
            builder.CloseComponent();

            builder.OpenElement(189, "div");
            builder.AddAttribute(190, "class", "page-header");
            builder.OpenElement(191, "div");
            builder.AddAttribute(192, "class", "page-header-content d-lg-flex");
            builder.OpenElement(193, "div");
            builder.AddAttribute(194, "class", "d-flex");
            builder.OpenElement(195, "h4");
            builder.AddAttribute(196, "class", "page-title mb-0");
            builder.AddContent(197, A["EmailReportTitle"].Value);
            builder.AddContent(198, " ");
            builder.AddContent(199, A["AddEdit"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(201, "div");
            builder.AddAttribute(202, "class", "content pt-0 mt-3");
            builder.OpenElement(203, "div");
            builder.AddAttribute(204, "class", "row align-items-end mb-3");
            builder.OpenElement(205, "div");
            builder.AddAttribute(206, "class", "col-12 col-md-auto ms-auto d-print-none");
            builder.OpenElement(207, "div");
            builder.AddAttribute(208, "class", "btn-list");
            // Importing is offered only while the report has no Id, so an existing report cannot
            // be replaced by an import.
            if (!_selectedReport.Id.HasValue)
            {
                builder.OpenElement(209, "a");
                builder.AddAttribute(210, "href", "javascript:;");
                builder.AddAttribute(211, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ImportModal.Open()));
                builder.AddMarkupContent(212, "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"icon icon-tabler icon-tabler-upload\" width=\"24\" height=\"24\" viewBox=\"0 0 24 24\" stroke-width=\"2\" stroke=\"currentColor\" fill=\"none\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path stroke=\"none\" d=\"M0 0h24v24H0z\" fill=\"none\"></path><path d=\"M4 17v2a2 2 0 0 0 2 2h12a2 2 0 0 0 2 -2v-2\"></path><polyline points=\"7 9 12 4 17 9\"></polyline><line x1=\"12\" y1=\"4\" x2=\"12\" y2=\"16\"></line></svg> ");
                builder.AddContent(213, A["Import"].Value);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(215, "div");
            builder.AddAttribute(216, "class", "card mb-3");
            builder.OpenElement(217, "div");
            builder.AddAttribute(218, "class", "card-body");
            builder.OpenElement(219, "div");
            builder.AddAttribute(220, "class", "row row-sm");

            builder.OpenElement(221, "div");
            builder.AddAttribute(222, "class", "col-md-10");
            builder.OpenElement(223, "div");
            builder.AddAttribute(224, "class", "form-group mb-3");
            builder.OpenElement(225, "label");
            builder.AddAttribute(226, "class", "form-label required");
            builder.AddContent(227, A["Name"].Value);
            builder.CloseElement();
            builder.OpenElement(229, "input");
            builder.AddAttribute(230, "type", "text");
            builder.AddAttribute(231, "autocomplete", "off");
            builder.AddAttribute(232, "class", "form-control");
            // BindConverter, CreateBinder and SetUpdatesAttributeName are the expanded form of
            // @bind on a plain input. The model updates on the change event (when the field loses
            // focus), not on every keystroke.
            builder.AddAttribute(233, "value", BindConverter.FormatValue(_selectedReport.Name));
            builder.AddAttribute(234, "onchange", EventCallback.Factory.CreateBinder(this, value => _selectedReport.Name = value, _selectedReport.Name));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(236, "div");
            builder.AddAttribute(237, "class", "col-md-2");
            builder.OpenElement(238, "div");
            builder.AddAttribute(239, "class", "form-group mb-3");
            builder.OpenElement(240, "label");
            builder.AddAttribute(241, "class", "form-label");
            builder.AddContent(242, A["Tags"].Value);
            // The add-tag control sits inside the label. When a tag is created, OnTagInserted
            // appends it to TagList so it can be selected at once.
            builder.OpenComponent<AddTag>(244);
            builder.AddAttribute(245, "OnInsertOrUpdated", EventCallback.Factory.Create<TagViewModel>(this, OnTagInserted));
            builder.CloseComponent();
            builder.CloseElement();
            // A multi-select over TagList that stores the chosen tag Ids in
            // _selectedReport.TagIds. Filtering ignores letter case.
            builder.OpenComponent<RadzenDropDown<IEnumerable<Guid?>>>(247);
            builder.AddAttribute(248, "Placeholder", A["Tag"].Value);
            builder.AddAttribute(249, "AllowClear", true);
            builder.AddAttribute(250, "AllowFiltering", true);
            builder.AddAttribute(251, "FilterCaseSensitivity", FilterCaseSensitivity.CaseInsensitive);
            builder.AddAttribute(252, "Multiple", true);
            builder.AddAttribute(253, "Data", TagList);
            builder.AddAttribute(254, "ValueProperty", "Id");
            builder.AddAttribute(255, "TextProperty", "TagName");
            builder.AddAttribute(256, "Style", "width:100%;");
            builder.AddAttribute(257, "Value", _selectedReport.TagIds);
            builder.AddAttribute(258, "ValueChanged", EventCallback.Factory.Create<IEnumerable<Guid?>>(this, value => _selectedReport.TagIds = value));
            builder.AddAttribute(259, "ValueExpression", (Expression<Func<IEnumerable<Guid?>>>)(() => _selectedReport.TagIds));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(261, "div");
            builder.AddAttribute(262, "class", "col-md-12");
            builder.OpenElement(263, "div");
            builder.AddAttribute(264, "class", "form-group mb-3");
            builder.OpenElement(265, "label");
            builder.AddAttribute(266, "class", "form-label");
            builder.AddContent(267, A["Description"].Value);
            builder.CloseElement();
            builder.OpenElement(269, "textarea");
            builder.AddAttribute(270, "class", "form-control");
            builder.AddAttribute(271, "autocomplete", "off");
            builder.AddAttribute(272, "rows", "3");
            builder.AddAttribute(273, "value", BindConverter.FormatValue(_selectedReport.Description));
            builder.AddAttribute(274, "onchange", EventCallback.Factory.CreateBinder(this, value => _selectedReport.Description = value, _selectedReport.Description));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(276, "div");
            builder.AddAttribute(277, "class", "col-md-6");
            builder.OpenElement(278, "div");
            builder.AddAttribute(279, "class", "form-group mb-3");
            builder.OpenElement(280, "label");
            builder.AddAttribute(281, "class", "form-label required");
            builder.AddContent(282, A["Connection"].Value);
            builder.CloseElement();
            builder.OpenElement(284, "select");
            builder.AddAttribute(285, "class", "form-select");
            // The connection is a non-nullable GUID. It stays Guid.Empty until a connection is
            // picked, and GenerateReport checks for that value.
            builder.AddAttribute(286, "value", BindConverter.FormatValue<Guid>(_selectedReport.EmailReport.DataConnectionId));
            builder.AddAttribute(287, "onchange", EventCallback.Factory.CreateBinder<Guid>(this, value => _selectedReport.EmailReport.DataConnectionId = value, _selectedReport.EmailReport.DataConnectionId));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(288, "option");
            builder.AddAttribute(289, "value");
            builder.AddContent(290, A["Choose"].Value);
            builder.CloseElement();
            // Option values are the connection Ids as strings, which the Guid binder parses back
            // when the selection changes.
            foreach (var connection in ConnectionList)
            {
                builder.OpenElement(291, "option");
                builder.AddAttribute(292, "value", connection.Id.ToString());
                builder.AddContent(293, connection.Name);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(295, "div");
            builder.AddAttribute(296, "class", "col-md-3");
            builder.OpenElement(297, "div");
            builder.AddAttribute(298, "class", "form-group mb-3");
            builder.OpenElement(299, "label");
            builder.AddAttribute(300, "class", "form-label required");
            builder.AddContent(301, A["CultureName"].Value);
            builder.CloseElement();
            builder.OpenElement(303, "select");
            builder.AddAttribute(304, "class", "form-select");
            // Only three cultures are offered: none, tr-TR and en-US. The value is stored as the
            // culture name string.
            builder.AddAttribute(305, "value", BindConverter.FormatValue(_selectedReport.EmailReport.Culture));
            builder.AddAttribute(306, "onchange", EventCallback.Factory.CreateBinder(this, value => _selectedReport.EmailReport.Culture = value, _selectedReport.EmailReport.Culture));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(307, "option");
            builder.AddAttribute(308, "value");
            builder.AddContent(309, A["Choose"].Value);
            builder.CloseElement();
            builder.OpenElement(311, "option");
            builder.AddAttribute(312, "value", "tr-TR");
            builder.AddContent(313, "TR");
            builder.CloseElement();
            builder.OpenElement(315, "option");
            builder.AddAttribute(316, "value", "en-US");
            builder.AddContent(317, "EN");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(319, "div");
            builder.AddAttribute(320, "class", "col-md-3");
            builder.OpenElement(321, "div");
            builder.AddAttribute(322, "class", "form-group mb-3");
            builder.OpenElement(323, "label");
            builder.AddAttribute(324, "class", "form-label required");
            builder.AddContent(325, A["ResultDateFormat"].Value);
            builder.CloseElement();
            // A free-text field with datalist suggestions. The user can pick one of
            // FormatsEnum.DateFomatList or type any other pattern, and whatever is typed is stored
            // unchanged.
            builder.OpenElement(327, "input");
            builder.AddAttribute(328, "type", "text");
            builder.AddAttribute(329, "id", "txtDateFormats");
            builder.AddAttribute(330, "list", "DateFormatList");
            builder.AddAttribute(331, "class", "form-control");
            builder.AddAttribute(332, "value", BindConverter.FormatValue(_selectedReport.EmailReport.ResultDateFormat));
            builder.AddAttribute(333, "onchange", EventCallback.Factory.CreateBinder(this, value => _selectedReport.EmailReport.ResultDateFormat = value, _selectedReport.EmailReport.ResultDateFormat));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.OpenElement(335, "datalist");
            builder.AddAttribute(336, "class", "col-4");
            builder.AddAttribute(337, "id", "DateFormatList");
            foreach (var dateFormat in FormatsEnum.DateFomatList)
            {
                builder.OpenElement(338, "option");
                builder.AddAttribute(339, "value", dateFormat.Id);
                builder.AddContent(340, dateFormat.Name);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(342, "div");
            builder.AddAttribute(343, "class", "col-md-3");
            builder.OpenElement(344, "div");
            builder.AddAttribute(345, "class", "form-group mb-3");
            builder.OpenElement(346, "label");
            builder.AddAttribute(347, "class", "form-label required");
            builder.AddContent(348, A["ResultNumberFormat"].Value);
            builder.AddContent(349, " ");
            builder.OpenElement(350, "a");
            builder.AddAttribute(351, "href", "javascript:;");
            builder.AddAttribute(352, "class", "form-help");
            // The "?" link opens the number-formats help modal at the large size.
            builder.AddAttribute(353, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NumberFormatsModal.Open("modal-lg")));
            builder.AddContent(354, "?");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(356, "input");
            builder.AddAttribute(357, "type", "text");
            builder.AddAttribute(358, "id", "txtNumberFormats");
            builder.AddAttribute(359, "list", "NumberFormatList");
            builder.AddAttribute(360, "class", "form-control");
            // Stored as free text and, like the date format, suggested from a datalist rather than
            // restricted to it.
            builder.AddAttribute(361, "value", BindConverter.FormatValue(_selectedReport.EmailReport.ExcelNumberFormat));
            builder.AddAttribute(362, "onchange", EventCallback.Factory.CreateBinder(this, value => _selectedReport.EmailReport.ExcelNumberFormat = value, _selectedReport.EmailReport.ExcelNumberFormat));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.OpenElement(364, "div");
            builder.AddAttribute(365, "class", "form-text text-muted");
            builder.AddContent(366, A["ResultNumberFormatDescription"].Value);
            builder.CloseElement();
            builder.OpenElement(368, "datalist");
            builder.AddAttribute(369, "class", "col-4");
            builder.AddAttribute(370, "id", "NumberFormatList");
            foreach (var numberFormat in FormatsEnum.NumberFomatList)
            {
                builder.OpenElement(371, "option");
                builder.AddAttribute(372, "value", numberFormat.Id);
                builder.AddContent(373, numberFormat.Name);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(375, "div");
            builder.AddAttribute(376, "class", "col-md-3");
            builder.OpenElement(377, "div");
            builder.AddAttribute(378, "class", "form-group mb-3");
            builder.OpenElement(379, "label");
            builder.AddAttribute(380, "class", "form-label required");
            builder.AddContent(381, A["Cron"].Value);
            builder.CloseElement();
            // The cron expression is free text with suggestions from FormatsEnum.CronList. This
            // page does not parse it.
            builder.OpenElement(383, "input");
            builder.AddAttribute(384, "type", "text");
            builder.AddAttribute(385, "list", "CronList");
            builder.AddAttribute(386, "class", "form-control");
            builder.AddAttribute(387, "value", BindConverter.FormatValue(_selectedReport.EmailReport.Cron));
            builder.AddAttribute(388, "onchange", EventCallback.Factory.CreateBinder(this, value => _selectedReport.EmailReport.Cron = value, _selectedReport.EmailReport.Cron));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.OpenElement(390, "div");
            builder.AddAttribute(391, "class", "form-text text-muted");
            // The localized cron description is wrapped in MarkupString, so any HTML in the
            // resource text is rendered as markup rather than escaped.
            builder.AddContent(392, new MarkupString(A["CronDescription"].Value));
            builder.CloseElement();
            builder.OpenElement(394, "datalist");
            builder.AddAttribute(395, "class", "col-4");
            builder.AddAttribute(396, "id", "CronList");
            foreach (var cron in FormatsEnum.CronList)
            {
                builder.OpenElement(397, "option");
                builder.AddAttribute(398, "value", cron.Id);
                builder.AddContent(399, cron.Name);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(401, "div");
            builder.AddAttribute(402, "class", "col-md-6");
            builder.OpenElement(403, "div");
            builder.AddAttribute(404, "class", "form-group mb-3");
            builder.OpenElement(405, "label");
            builder.AddAttribute(406, "class", "form-label");
            builder.AddContent(407, A["TotalColumns"].Value);
            builder.CloseElement();
            builder.OpenElement(409, "input");
            builder.AddAttribute(410, "type", "text");
            builder.AddAttribute(411, "autocomplete", "off");
            builder.AddAttribute(412, "class", "form-control");
            // TotalColumns is kept as one string. The hint beneath it asks for names separated by
            // commas.
            builder.AddAttribute(413, "value", BindConverter.FormatValue(_selectedReport.EmailReport.TotalColumns));
            builder.AddAttribute(414, "onchange", EventCallback.Factory.CreateBinder(this, value => _selectedReport.EmailReport.TotalColumns = value, _selectedReport.EmailReport.TotalColumns));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.OpenElement(416, "small");
            builder.AddAttribute(417, "class", "form-text text-muted");
            builder.AddContent(418, A["SeperateWithComma"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(420, "div");
            builder.AddAttribute(421, "class", "col-md-12");
            builder.OpenElement(422, "div");
            builder.AddAttribute(423, "class", "form-group mb-3");
            builder.OpenElement(424, "label");
            builder.AddAttribute(425, "class", "form-label");
            builder.AddContent(426, A["AuthorizedUsers"].Value);
            builder.CloseElement();
            // A multi-select of users that stores their Ids in _selectedReport.UserIds, showing
            // each user's NameSurname.
            builder.OpenComponent<RadzenDropDown<IEnumerable<Guid?>>>(428);
            builder.AddAttribute(429, "Placeholder", A["Choose"].Value);
            builder.AddAttribute(430, "AllowClear", true);
            builder.AddAttribute(431, "AllowFiltering", true);
            builder.AddAttribute(432, "FilterCaseSensitivity", FilterCaseSensitivity.CaseInsensitive);
            builder.AddAttribute(433, "Multiple", true);
            builder.AddAttribute(434, "Data", Users);
            builder.AddAttribute(435, "TextProperty", "NameSurname");
            builder.AddAttribute(436, "ValueProperty", "Id");
            builder.AddAttribute(437, "Style", "width:100%;");
            builder.AddAttribute(438, "Value", _selectedReport.UserIds);
            builder.AddAttribute(439, "ValueChanged", EventCallback.Factory.Create<IEnumerable<Guid?>>(this, value => _selectedReport.UserIds = value));
            builder.AddAttribute(440, "ValueExpression", (Expression<Func<IEnumerable<Guid?>>>)(() => _selectedReport.UserIds));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(442, "div");
            builder.AddAttribute(443, "class", "col-md-12");
            builder.OpenElement(444, "div");
            builder.AddAttribute(445, "class", "form-check mb-2");
            // Change calls OnChangeSendSeperately, which drops every report parameter when the box
            // is cleared. ValueChanged stores the flag itself. Ticking the box keeps any existing
            // parameters.
            builder.OpenComponent<RadzenCheckBox<bool>>(446);
            builder.AddAttribute(447, "Class", "form-check-input");
            builder.AddAttribute(448, "Change", EventCallback.Factory.Create<bool>(this, value => OnChangeSendSeperately(value)));
            builder.AddAttribute(449, "Value", _selectedReport.EmailReport.SendSeparately);
            builder.AddAttribute(450, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _selectedReport.EmailReport.SendSeparately = value));
            builder.AddAttribute(451, "ValueExpression", (Expression<Func<bool>>)(() => _selectedReport.EmailReport.SendSeparately));
            builder.CloseComponent();
            builder.OpenElement(453, "label");
            builder.AddAttribute(454, "class", "form-check-label");
            builder.AddAttribute(455, "for", "cc_ls_c");
            builder.AddContent(456, A["SendIndividually"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // The parameters card appears only when at least one user parameter exists and sending
            // separately is on. With an empty UserParameters list it stays hidden even if the flag
            // is set.
            if (UserParameters.Count > 0 && _selectedReport.EmailReport.SendSeparately)
            {
                builder.OpenElement(457, "div");
                builder.AddAttribute(458, "class", "card mb-3");
                builder.OpenElement(459, "div");
                builder.AddAttribute(460, "id", "tab-param-2");
                builder.AddAttribute(461, "class", "card tab-pane");
                builder.OpenElement(462, "div");
                builder.AddAttribute(463, "class", "card-header");
                builder.OpenElement(464, "div");
                builder.AddAttribute(465, "class", "card-actions");
                builder.OpenElement(466, "a");
                builder.AddAttribute(467, "href", "javascript:;");
                // Passing null makes OpenParameterModal create and add a new external parameter.
                builder.AddAttribute(468, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenParameterModal(null)));
                builder.AddMarkupContent(469, "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"icon\" width=\"24\" height=\"24\" viewBox=\"0 0 24 24\" stroke-width=\"2\" stroke=\"currentColor\" fill=\"none\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path stroke=\"none\" d=\"M0 0h24v24H0z\" fill=\"none\"></path><line x1=\"12\" y1=\"5\" x2=\"12\" y2=\"19\"></line><line x1=\"5\" y1=\"12\" x2=\"19\" y2=\"12\"></line></svg> ");
                builder.AddContent(470, A["Add"].Value);
                builder.AddContent(471, " ");
                builder.AddContent(472, A["Parameter"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(474, "div");
                builder.AddAttribute(475, "class", "card-body");
                // The test-user picker appears only once the report has at least one external
                // parameter to fill.
                if (_selectedReport.ReportParameters.Count(x => x.ParameterTypeCodeId == Data.Enums.Enums.ReportParameterType.ExternalParameter.Id) > 0)
                {
                    builder.OpenElement(476, "div");
                    builder.AddAttribute(477, "class", "row");
                    builder.OpenElement(478, "div");
                    builder.AddAttribute(479, "class", "col-12");
                    builder.OpenElement(480, "div");
                    builder.AddAttribute(481, "class", "form-group mb-3");
                    builder.OpenElement(482, "label");
                    builder.AddAttribute(483, "class", "form-label required");
                    builder.AddContent(484, A["TestUser"].Value);
                    builder.CloseElement();
                    builder.OpenComponent<RadzenDropDown<Guid?>>(486);
                    builder.AddAttribute(487, "AllowClear", true);
                    builder.AddAttribute(488, "Class", "w-100");
                    builder.AddAttribute(489, "Placeholder", A["Choose"].Value);
                    builder.AddAttribute(490, "Data", Users);
                    builder.AddAttribute(491, "ValueProperty", "Id");
                    builder.AddAttribute(492, "TextProperty", "NameSurname");
                    // Choosing or clearing a test user calls OnTestUserChangeChange, which fills
                    // or empties the linked parameter values.
                    builder.AddAttribute(493, "Change", EventCallback.Factory.Create<object>(this, OnTestUserChangeChange));
                    // The users' Id is a Guid, kept on the report as text.
                    builder.AddAttribute(494, "Value", TestUserGuid);
                    // The write goes through TestUserGuid, which stores the Guid as text on the
                    // report.
                    builder.AddAttribute(495, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => TestUserGuid = value));
                    builder.AddAttribute(496, "ValueExpression", (Expression<Func<Guid?>>)(() => TestUserGuid));
                    builder.CloseComponent();
                    builder.OpenElement(498, "small");
                    builder.AddAttribute(499, "class", "form-text text-muted");
                    builder.AddContent(500, A["TestUserWarning"].Value);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(501, "<hr>");
                    builder.CloseElement();
                    builder.CloseElement();
                }
                // Only external parameters are listed, in ascending Order. For example, parameters
                // with orders 3, 1 and 2 render as 1, 2, 3.
                foreach (var item in _selectedReport.ReportParameters
                    .Where(x => x.ParameterTypeCodeId == Data.Enums.Enums.ReportParameterType.ExternalParameter.Id)
                    .OrderBy(x => x.Order))
                {
                    builder.OpenElement(502, "div");
                    builder.AddAttribute(503, "class", "col-3");
                    builder.OpenElement(504, "div");
                    builder.AddAttribute(505, "class", "form-group mb-3");
                    builder.OpenElement(506, "label");
                    // Required parameters get the "required" label class. Optional ones get no
                    // extra class.
                    builder.AddAttribute(507, "class", "form-label " + (item.IsRequired ? "required" : string.Empty));
                    builder.AddContent(508, item.Name);
                    builder.AddContent(509, " ");
                    // The label shows the programmatic name after a non-breaking space, with an
                    // "@" in front.
                    builder.AddContent(510, "\u00A0 (@" + item.ProgrammaticName + ")");
                    builder.OpenElement(512, "a");
                    builder.AddAttribute(513, "href", "javascript:;");
                    // Each loop iteration has its own item variable, so every edit link opens its
                    // own parameter in the modal.
                    builder.AddAttribute(514, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenParameterModal(item)));
                    builder.OpenElement(515, "svg");
                    builder.AddAttribute(516, "xmlns", "http://www.w3.org/2000/svg");
                    builder.AddAttribute(517, "class", "icon icon-tabler icon-tabler-edit");
                    builder.AddAttribute(518, "width", "24");
                    builder.AddAttribute(519, "height", "24");
                    builder.AddAttribute(520, "viewBox", "0 0 24 24");
                    builder.AddAttribute(521, "stroke-width", "2");
                    builder.AddAttribute(522, "stroke", "currentColor");
                    builder.AddAttribute(523, "fill", "none");
                    builder.AddAttribute(524, "stroke-linecap", "round");
                    builder.AddAttribute(525, "stroke-linejoin", "round");
                    builder.OpenElement(526, "desc");
                    builder.AddContent(527, A["DownloadIconDescription"].Value);
                    builder.CloseElement();
                    builder.AddMarkupContent(528, "<path stroke=\"none\" d=\"M0 0h24v24H0z\" fill=\"none\"></path><path d=\"M7 7h-1a2 2 0 0 0 -2 2v9a2 2 0 0 0 2 2h9a2 2 0 0 0 2 -2v-1\"></path><path d=\"M20.385 6.585a2.1 2.1 0 0 0 -2.97 -2.97l-8.415 8.385v3h3l8.385 -8.415z\"></path><path d=\"M16 5l3 3\"></path>");
                    builder.CloseElement();
                    builder.AddContent(529, " ");
                    builder.AddContent(530, A["Edit"].Value);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.OpenElement(532, "input");
                    builder.AddAttribute(533, "type", "text");
                    builder.AddAttribute(534, "autocomplete", "off");
                    builder.AddAttribute(535, "class", "form-control");
                    builder.AddAttribute(536, "required");
                    builder.AddAttribute(537, "value", BindConverter.FormatValue(item.Value));
                    // The typed value is written onto the parameter object. GenerateReport sends
                    // these same objects, with their values, to the query service.
                    builder.AddAttribute(538, "onchange", EventCallback.Factory.CreateBinder(this, value => item.Value = value, item.Value));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(539, "div");
            builder.AddAttribute(540, "class", "row row-sm row-deck row-cards");
            builder.OpenElement(541, "div");
            builder.AddAttribute(542, "class", "col-12");
            builder.OpenElement(543, "div");
            builder.AddAttribute(544, "class", "card");
            builder.OpenElement(545, "div");
            builder.AddAttribute(546, "class", "card-body");
            builder.OpenElement(547, "div");
            builder.AddAttribute(548, "class", "row mb-3");
            builder.OpenElement(549, "div");
            builder.AddAttribute(550, "class", "col-12");
            builder.OpenElement(551, "div");
            builder.AddAttribute(552, "class", "mb-3");
            builder.OpenElement(553, "label");
            builder.AddAttribute(554, "class", "form-label");
            builder.AddContent(555, A["Query"].Value);
            builder.CloseElement();
            // A toolbar above the editor with two actions: Format, which calls FormatSql, and Run,
            // which calls GenerateReport.
            builder.OpenComponent<Navigations.SfToolbar>(557);
            builder.AddAttribute(558, "ChildContent", (RenderFragment)(toolbar =>
            {
                toolbar.OpenComponent<Navigations.ToolbarItems>(559);
                toolbar.AddAttribute(560, "ChildContent", (RenderFragment)(items =>
                {
                    items.OpenComponent<Navigations.ToolbarItem>(561);
                    items.AddAttribute(562, "Align", Navigations.ItemAlign.Left);
                    items.AddAttribute(563, "Template", (RenderFragment)(template =>
                    {
                        template.AddMarkupContent(564, "<h6>Query</h6>");
                    }));
                    items.CloseComponent();
                    items.OpenComponent<Navigations.ToolbarItem>(566);
                    items.AddAttribute(567, "PrefixIcon", "e-icons e-justify");
                    items.AddAttribute(568, "TooltipText", "Format query");
                    items.AddAttribute(569, "Align", Navigations.ItemAlign.Right);
                    items.AddAttribute(570, "OnClick", EventCallback.Factory.Create<Navigations.ClickEventArgs>(this, FormatSql));
                    items.CloseComponent();
                    items.OpenComponent<Navigations.ToolbarItem>(572);
                    items.AddAttribute(573, "PrefixIcon", "e-icons e-play");
                    items.AddAttribute(574, "TooltipText", "Run query");
                    items.AddAttribute(575, "Align", Navigations.ItemAlign.Right);
                    items.AddAttribute(576, "OnClick", EventCallback.Factory.Create<Navigations.ClickEventArgs>(this, GenerateReport));
                    items.CloseComponent();
                }));
                toolbar.CloseComponent();
            }));
            builder.CloseComponent();
            // The id "sql-editor" is the same element id that OnAfterRenderAsync checks for before
            // writing the stored query into the editor.
            builder.OpenComponent<StandaloneCodeEditor>(578);
            builder.AddAttribute(579, "Id", "sql-editor");
            builder.AddAttribute(580, "ConstructionOptions", new Func<StandaloneCodeEditor, StandaloneEditorConstructionOptions>(EditorConstructionOptions));
            builder.AddComponentReferenceCapture(581, component => _monacoEditor = (StandaloneCodeEditor)component);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            // The result grid. It shows a clear button, and its reference is captured so
            // GenerateReport can load rows into it.
            builder.OpenComponent<Table>(583);
            builder.AddAttribute(584, "ShowClearButton", true);
            builder.AddComponentReferenceCapture(585, component => _table = (Table)component);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(587, "div");
            builder.AddAttribute(588, "class", "text-end");
            builder.OpenElement(589, "a");
            builder.AddAttribute(590, "href", "javascript:;");
            builder.AddAttribute(591, "class", "btn btn-light");
            // Cancel is plain browser JavaScript that goes back in history. It changes no
            // component state and saves nothing.
            builder.AddAttribute(592, "onclick", "history.back()");
            builder.AddContent(593, A["Cancel"].Value);
            builder.CloseElement();
            builder.AddContent(594, " ");
            builder.OpenElement(595, "button");
            builder.AddAttribute(596, "type", "button");
            builder.AddAttribute(597, "class", "btn btn-primary ms-auto");
            // Save reads the query from the editor, validates, and persists. See Save.
            builder.AddAttribute(598, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
            builder.AddContent(599, A["Save"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        #endregion

        #region Report

        /// <summary>
        /// Runs two gates before loading: a non-positive DaysToStoreShare setting, or a user
        /// without the tenant-admin feature, causes a forced reload to "/" and nothing else
        /// happens. Otherwise the report and each lookup list are loaded one after another.
        /// FillReport runs first so the model is in place before the lists arrive.
        /// </summary>
        protected async override Task OnInitializedAsync()
        {
            if (options.Value.DaysToStoreShare <= 0)
            {
                NavigationManager.NavigateTo("/", true);
                return;
            }

            // The feature value is compared with true.ToString(), which is the text "True".
            if (!IdentityHandler.IsHaveAFeature(Common.Constants.IsTenantAdmin, true.ToString()))
            {
                NavigationManager.NavigateTo("/", true);
                return;
            }

            await FillReport();
            ConnectionList = await ConnectionService.GetList(Data.Enums.Enums.ConnectionSourceType.Database.Id);
            Users = await UserService.GetList<UserViewModel>();
            TagList = await TagService.GetList();
            UserParameters = await ReportParameterService.GetUserParameterList();
            Cultures = ReportParameterService.GetCultures();
        }

        /// <summary>
        /// Runs after every render. Until the query has been placed, it checks through JavaScript
        /// that the editor's element exists and then writes EmailReport.Query, using an empty
        /// string when it is null. After that _isEditorLoaded stays true, so later renders leave
        /// the user's edits alone.
        /// </summary>
        protected async override Task OnAfterRenderAsync(bool firstRender)
        {
            if (!_isEditorLoaded && _monacoEditor != null)
            {
                bool isExists = await JSRuntime.InvokeAsync<bool>("checkIsElementExists", "sql-editor");
                if (isExists)
                {
                    _isEditorLoaded = true;
                    await _monacoEditor.SetValue(_selectedReport.EmailReport.Query ?? string.Empty);
                }
            }
        }

        /// <summary>
        /// Passed to the editor as its construction callback. It sets the editor to SQL and turns
        /// off line numbers, folding and the minimap, with automatic layout so the editor resizes
        /// with its container.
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
                Minimap = new EditorMinimapOptions()
                {
                    Enabled = false
                }
            };
        }

        /// <summary>
        /// Round-trips the editor text through the page's JavaScript formatSql function and
        /// replaces the editor content with the result. It does nothing while the editor reference
        /// is still null.
        /// </summary>
        private async Task FormatSql()
        {
            if (_monacoEditor != null)
            {
                string sqlText = await _monacoEditor.GetValue();
                string formattedQuery = await JSRuntime.InvokeAsync<string>("formatSql", sqlText);
                await _monacoEditor.SetValue(formattedQuery);
            }
        }

        /// <summary>
        /// With no ReportId, builds a blank report of the email data-serve type with a fresh
        /// EmailReport, so the form's EmailReport bindings have an object to read. With an id, the
        /// report comes from ReportService.GetReport(id, false).
        /// </summary>
        private async Task FillReport()
        {
            if (string.IsNullOrWhiteSpace(ReportId))
            {
                _selectedReport = new ReportViewModel
                {
                    DataServeTypeCodeId = Data.Enums.Enums.DataServeType.Email.Id,
                    EmailReport = new EmailReportViewModel()
                };
            }
            else
            {
                // An id in the route that is not a valid GUID, like a failed service result, only
                // shows a toast and leaves the empty model in place.
                ServiceResult<ReportViewModel> result = Guid.TryParse(ReportId, out var reportId)
                    ? await ReportService.GetReport(reportId, false)
                    : new ServiceResultBuilder<ReportViewModel>().BuildError("Report not found.");
                // On success the loaded model replaces the current one. Otherwise the current
                // model is kept and only a toast is shown.
                if (result.Status == ServiceResultStatusEnum.Success)
                {
                    _selectedReport = result.Result;
                    // OnAfterRenderAsync puts the query into the editor once the editor exists.
                    _isEditorLoaded = false;
                }
                else
                {
                    ToastService.ShowError(result.Message);
                }
            }
        }

        /// <summary>
        /// Replaces the whole model with the imported report. If the editor already exists, its
        /// text is set straight away, because OnAfterRenderAsync will not write it again once
        /// _isEditorLoaded is true. StateHasChanged then redraws every field from the imported
        /// values.
        /// </summary>
        private async Task UploadReport(ReportViewModel vm)
        {
            _selectedReport = vm;
            if (_monacoEditor != null)
            {
                await _monacoEditor.SetValue(_selectedReport.EmailReport.Query ?? string.Empty);
            }
            StateHasChanged();
        }
        #endregion

        #region Parameter

        /// <summary>
        /// Adapts the string TestUserId to the Guid? the dropdown needs. Text that is not a GUID,
        /// or null, reads as null, so "abc" shows no selection. Setting null stores null.
        /// </summary>
        private Guid? TestUserGuid
        {
            get => Guid.TryParse(_selectedReport.TestUserId, out var id) ? id : null;
            set => _selectedReport.TestUserId = value?.ToString();
        }

        /// <summary>
        /// With a user chosen, the user is fetched, then for each external parameter linked to a
        /// user parameter that user's stored value is fetched, one service call per parameter, and
        /// copied in. A missing value becomes null. Clearing the user empties those same
        /// parameters. Parameters with no UserParameterId are left as they are in both cases.
        /// </summary>
        private async Task OnTestUserChangeChange(object id)
        {
            if (id != null)
            {
                // The dropdown's Change passes the chosen value as an object, and it is unboxed
                // here as a Guid.
                var user = await UserService.Get((Guid)id);
                var parameters = _selectedReport.ReportParameters.Where(x => x.ParameterTypeCodeId == Data.Enums.Enums.ReportParameterType.ExternalParameter.Id && x.UserParameterId != null);
                foreach (var item in parameters)
                {
                    var param = await ReportParameterService.GetUserParameter(user.Id.Value, item.UserParameterId.Value);
                    item.Value = param?.Value;
                }
            }
            else
            {
                var parameters = _selectedReport.ReportParameters.Where(x => x.ParameterTypeCodeId == Data.Enums.Enums.ReportParameterType.ExternalParameter.Id && x.UserParameterId != null);
                foreach (var item in parameters)
                {
                    item.Value = null;
                }
            }
            // Forces a re-render so the parameter inputs show the values just filled or cleared.
            StateHasChanged();
        }

        #endregion

        #region Operation

        private async Task Save()
        {
            //while saving get query value from editor
            var vm = _selectedReport.EmailReport;
            string sqlText = await _monacoEditor.GetValue();
            vm.Query = sqlText;
            // An empty or whitespace query is rejected before any validator runs.
            if (String.IsNullOrWhiteSpace(_selectedReport.EmailReport.Query))
            {
                ToastService.ShowError(L["ErrorMessage"]);
                return;
            }

            // Both validators always run, and both results must be valid. For example, a valid
            // report with an invalid email part still shows the required-fields toast.
            var reportResult = await new ReportViewModelValidator().ValidateAsync(_selectedReport);
            var emailReportResult = await new EmailReportViewModelValidator().ValidateAsync(_selectedReport.EmailReport);
            if (reportResult.IsValid && emailReportResult.IsValid)
            {
                // On success the page force-navigates to the dashboard view of the returned report
                // Id. On failure the service message is shown and every edit stays on the page.
                var serviceResult = await ReportService.Save(_selectedReport);
                if (serviceResult.Status == ServiceResultStatusEnum.Success)
                {
                    NavigationManager.NavigateTo($"/dashboard/show/{serviceResult.Result.Id}", true);
                }
                else
                {
                    ToastService.ShowError(serviceResult.Message);
                }
            }
            else
            {
                ToastService.ShowError(A["PleaseFillAllRequiredFields"]);
            }
        }

        /// <summary>
        /// Clearing the flag, or a null value, replaces the list with a new empty one, removing
        /// every parameter, including any that _selectedReportParameter still references. Turning
        /// the flag on leaves the list unchanged.
        /// </summary>
        private void OnChangeSendSeperately(bool? value)
        {
            if (value == false || value == null)
            {
                _selectedReport.ReportParameters = new List<ReportParameterViewModel>();
            }
        }

        /// <summary>
        /// The order is: check for a connection (Guid.Empty means none is selected), copy the
        /// editor text into the model, reject an empty query, block the UI, run the query with the
        /// current parameter objects, and load the rows into the table.
        /// </summary>
        private async Task GenerateReport()
        {
            if (_selectedReport.EmailReport.DataConnectionId == Guid.Empty)
            {
                ToastService.ShowError(A["PleaseSelectConnectionMessage"]);
                return;
            }

            var vm = _selectedReport.EmailReport;
            string sqlText = await _monacoEditor.GetValue();
            vm.Query = sqlText;
            if (String.IsNullOrWhiteSpace(_selectedReport.EmailReport.Query))
            {
                ToastService.ShowError(L["ErrorMessage"]);
                return;
            }

            // The page is blocked for the query's duration; a failed query shows its error and is
            // unblocked too.
            await JSRuntime.InvokeVoidAsync("BlockUI.block");

            _isLoading = true;
            try
            {
                // The table loads its dates with the fixed "MM/dd/yyyy" pattern, not the report's
                // ResultDateFormat.
                var result = await QueryService.RunQuery(_selectedReport.EmailReport.DataConnectionId, _selectedReport.EmailReport.Query, _selectedReport.ReportParameters);
                _table.Load(result, "MM/dd/yyyy");
            }
            catch (Exception ex)
            {
                // The exception is caught, so the steps that follow, including unblocking the UI,
                // still run after a failed query.
                ToastService.ShowError(ex.Message);
            }
            _isLoading = false;
            await JSRuntime.InvokeVoidAsync("BlockUI.unblock");
            // Re-renders so the table and any state changes made during the run are shown.
            StateHasChanged();
        }

        #endregion

        #region Parameter

        /// <summary>
        /// A null argument means add: a new external parameter is created with Order one above the
        /// current highest, or 1 if the list is empty. For example, orders 1, 2 and 5 give 6. It is
        /// added to the list at once so the card shows it while it is being edited. An existing
        /// parameter is edited in place.
        /// </summary>
        public void OpenParameterModal(ReportParameterViewModel vm)
        {
            _selectedReportParameter = vm ?? new ReportParameterViewModel
            {
                ParameterTypeCodeId = Data.Enums.Enums.ReportParameterType.ExternalParameter.Id,
                Order = _selectedReport.ReportParameters.Count == 0 ? 1 : _selectedReport.ReportParameters.Max(x => x.Order) + 1,
                IsNew = true
            };
            // Makes IsNew match the argument, so an existing parameter that is reopened always
            // counts as not new. That choice controls whether the Delete button appears and what
            // Cancel removes.
            _selectedReportParameter.IsNew = vm == null ? true : false;
            if (vm == null)
            {
                _selectedReportParameter.ColumnCss = "col-md-3";
                _selectedReport.ReportParameters.Add(_selectedReportParameter);
            }
            // Opens the modal at extra-large size, then re-renders so the form picks up the newly
            // selected model.
            ParameterModal.Open("modal-xl");
            StateHasChanged();
        }

        /// <summary>
        /// Cancel removes a parameter only if it was being added. Edits to an existing parameter
        /// are not reverted, because the form wrote them directly onto the object in the list.
        /// </summary>
        private void CloseParameterModal()
        {
            if (_selectedReportParameter.IsNew)
            {
                _selectedReport.ReportParameters.Remove(_selectedReportParameter);
            }
            ParameterModal.Close();
        }

        /// <summary>
        /// Removes the parameter object from the report's list and closes the modal. The list
        /// change shows up when the parameters card next renders.
        /// </summary>
        private void DeleteParameter(ReportParameterViewModel vm)
        {
            _selectedReport.ReportParameters.Remove(vm);
            ParameterModal.Close();
        }

        private void OnParameterTypeValueChanged(Guid? value)
        {
            _selectedReportParameter.ParameterTypeCodeId = value;
            _selectedReportParameter.ParamDate = null;
            _selectedReportParameter.ParamDropdown = null;
            _selectedReportParameter.ParamDropdownQuery = null;
            _selectedReportParameter.ParameterTypeCodeDisplayName = A["StaticUserParameters"];
            StateHasChanged();
        }

        /// <summary>
        /// Closing is all that is needed, because the parameter already sits in the report's list
        /// with its edits applied.
        /// </summary>
        void SaveParameter()
        {
            ParameterModal.Close();
        }
        #endregion

        #region UI Events
        /// <summary>
        /// Appends the new tag so the tags dropdown offers it without reloading TagList, then
        /// re-renders.
        /// </summary>
        void OnTagInserted(TagViewModel vm)
        {
            TagList.Add(vm);
            StateHasChanged();
        }

        void LoadClientsideGridReport()
        {

        }
        #endregion
    }
}
