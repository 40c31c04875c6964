/*
 * Renders a chat-style page where the user picks one of their AI reports, types or dictates a
 * question, and sends it. The service answers with a SQL string, which is run against the report's
 * data connection and shown in a client-side grid. On initialization the component loads the
 * current user's reports, selects one, tells the parent through OnReportFilled, and asks
 * JavaScript to load the waiting messages. Send wraps the service calls in a non-closable modal
 * and a JavaScript step sequence. It reads SelectedReport, which only SelectReport sets, so a
 * report must be selected before anything can be sent.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Bridatec.Common.ServiceResult;
using Bridatec.Data;
using Bridatec.Data.Enums;
using Bridatec.Data.ViewModels;
using Bridatec.Resources;
using Bridatec.Services;
using Bridatec.Utils;
using Bridatec.Utils.Components;
using Bridatec.Utils.Identity;
using System.Dynamic;
using System.Globalization;
using System.Linq.Expressions;
using static Bridatec.Common.Constants;

namespace Bridatec.Pages.Components.Report;

public class AskAITestView : ComponentBase
{
    [Parameter]
    public Guid? AIReportId { get; set; }

    /// <summary>
    /// Not a parameter: the dropdown's two-way binding keeps this in step with the chosen report
    /// Id, and SelectReport looks it up in Reports.
    /// </summary>
    public Guid? SelectedAIReportId { get; set; }
    [Parameter]
    public bool IsWidget { get; set; }
    /// <summary>
    /// Raised with the report's name and Id only when the selected Id matches one of the loaded
    /// Reports.
    /// </summary>
    [Parameter]
    public EventCallback<(string reportName, Guid reportId)> OnReportFilled { get; set; }

    /// <summary>
    /// Feeds the dropdown and is loaded once in OnInitializedAsync; with ValueProperty "Id", the
    /// dropdown's values are report Ids.
    /// </summary>
    private List<Data.ViewModels.ReportViewModel> Reports { get; set; } = new();
    private Data.ViewModels.ReportViewModel SelectedReport { get; set; }
    private NonClosableModal Modal { get; set; }
    private Modal SqlModal { get; set; }
    /// <summary>
    /// Either empty or the Turkish marker plus a dot, inserted into the waiting-message file paths
    /// by LoadWaitingMessages.
    /// </summary>
    private string MessagesPostfix { get; set; }
    /// <summary>
    /// Set only from a successful SendMessage result, together with Prompt.
    /// </summary>
    private string Sql { get; set; }
    private string Prompt { get; set; }
    private bool IsBusy { get; set; } = false;

    /// <summary>
    /// Holds the text being typed. SelectReport replaces it with a new instance with IsUser true,
    /// which also empties the text box.
    /// </summary>
    private Data.ViewModels.ChatMessageViewModel CurrentMessage { get; set; } = new();
    /// <summary>
    /// Starts as a fresh instance so it is not null before the first render; the reference capture
    /// in BuildRenderTree then swaps in the rendered grid.
    /// </summary>
    private IClientSideGrid GridClientside { get; set; } = new DynamicGridClientSide();

    /// <summary>
    /// Fixed HTML added verbatim at the top of the chat container; no field or method of the
    /// component changes it.
    /// </summary>
    private const string SampleChatMarkup =
        "<div class=\"chat-messages\"><div class=\"message user\"><p>Hi there!</p></div>\r\n" +
        "        <div class=\"message bot\"><div class=\"card\"><div class=\"card-header d-sm-flex pt-sm-0 pb-0\"><h6 class=\"align-self-sm-center mb-sm-0\">Underline tabs</h6>\r\n" +
        "                    <div class=\"ms-sm-auto\"><ul class=\"nav nav-tabs nav-tabs-underline card-header-tabs mb-0\" role=\"tablist\"><li class=\"nav-item\" role=\"presentation\"><a href=\"#card-underline-tab1\" class=\"nav-link active\" data-bs-toggle=\"tab\" aria-selected=\"true\" role=\"tab\"><i class=\"ph ph-house me-2\"></i>\r\n" +
        "                                    Home\r\n" +
        "                                </a></li>\r\n" +
        "                            <li class=\"nav-item\" role=\"presentation\"><a href=\"#card-underline-tab2\" class=\"nav-link\" data-bs-toggle=\"tab\" aria-selected=\"false\" tabindex=\"-1\" role=\"tab\"><i class=\"ph ph-chart-bar me-2\"></i>\r\n" +
        "                                    Stats\r\n" +
        "                                </a></li>\r\n" +
        "                            <li class=\"nav-item dropdown\" role=\"presentation\"><a href=\"#\" class=\"nav-link dropdown-toggle\" data-bs-toggle=\"dropdown\"><i class=\"ph ph-gear\"></i></a>\r\n" +
        "\r\n" +
        "                                <div class=\"dropdown-menu dropdown-menu-end\"><a href=\"#card-underline-tab3\" tabindex=\"-1\" class=\"dropdown-item\" data-bs-toggle=\"tab\" aria-selected=\"false\" role=\"tab\"><i class=\"ph ph-user me-2\"></i>\r\n" +
        "                                        Profile settings\r\n" +
        "                                    </a>\r\n" +
        "                                    <a href=\"#card-underline-tab4\" tabindex=\"-1\" class=\"dropdown-item\" data-bs-toggle=\"tab\" aria-selected=\"false\" role=\"tab\"><i class=\"ph ph-stack me-2\"></i>\r\n" +
        "                                        Layout settings\r\n" +
        "                                    </a></div></li></ul></div></div>\r\n" +
        "\r\n" +
        "                <div class=\"card-body tab-content\"><div class=\"tab-pane fade show active\" id=\"card-underline-tab1\" role=\"tabpanel\"><p>Here are some additional details:</p>\r\n" +
        "                        <ul><li>Total Users: 3</li>\r\n" +
        "                            <li>Average Age: 35.7</li>\r\n" +
        "                            <li>Roles: Developer, Designer, Manager</li></ul></div>\r\n" +
        "\r\n" +
        "                    <div class=\"tab-pane fade\" id=\"card-underline-tab2\" role=\"tabpanel\"><table class=\"table\"><thead><tr><th>ID</th>\r\n" +
        "                                    <th>Name</th>\r\n" +
        "                                    <th>Age</th>\r\n" +
        "                                    <th>Role</th></tr></thead>\r\n" +
        "                            <tbody><tr><td>1</td>\r\n" +
        "                                    <td>John Doe</td>\r\n" +
        "                                    <td>28</td>\r\n" +
        "                                    <td>Developer</td></tr>\r\n" +
        "                                <tr><td>2</td>\r\n" +
        "                                    <td>Jane Smith</td>\r\n" +
        "                                    <td>34</td>\r\n" +
        "                                    <td>Designer</td></tr>\r\n" +
        "                                <tr><td>3</td>\r\n" +
        "                                    <td>Sam Green</td>\r\n" +
        "                                    <td>45</td>\r\n" +
        "                                    <td>Manager</td></tr></tbody></table></div>\r\n" +
        "\r\n" +
        "                    <div class=\"tab-pane fade\" id=\"card-underline-tab3\" role=\"tabpanel\">\r\n" +
        "                        This is the third card tab content\r\n" +
        "                    </div>\r\n" +
        "\r\n" +
        "                    <div class=\"tab-pane fade\" id=\"card-underline-tab4\" role=\"tabpanel\">\r\n" +
        "                        This is the fourth card tab content\r\n" +
        "                    </div></div></div></div>\r\n" +
        "        <div class=\"message user\"><p>Can you tell me about Bootstrap?</p></div>\r\n" +
        "        <div class=\"message bot\"><p>Sure! Bootstrap is a popular front-end framework for building responsive and mobile-first websites. It includes HTML, CSS, and JavaScript components.</p></div>\r\n" +
        "        <div class=\"message user\"><p>That sounds great! How do I get started?</p></div>\r\n" +
        "        <div class=\"message bot\"><p>You can include Bootstrap in your project via a CDN link or by downloading it from the official website. Check out their documentation for more details.</p></div>\r\n" +
        "        <div class=\"message user\"><p>Thanks! What about CSS Grid?</p></div>\r\n" +
        "        <div class=\"message bot\"><p>CSS Grid is a layout system that allows you to create complex grid-based layouts with ease. It's a powerful tool for modern web design.</p></div>\r\n" +
        "        <div class=\"message user\"><p>Can I use Bootstrap and CSS Grid together?</p></div>\r\n" +
        "        <div class=\"message bot\"><p>Absolutely! Bootstrap and CSS Grid can be used together to create flexible and responsive layouts. You can use Bootstrap for components and CSS Grid for custom layouts.</p></div>\r\n" +
        "        <div class=\"message user\"><p>That's awesome! Thanks for the help.</p></div>\r\n" +
        "        <div class=\"message bot\"><p>You're welcome! Let me know if you have any more questions.</p></div>\r\n" +
        "        <div class=\"message user\"><p>Will do. Have a great day!</p></div>\r\n" +
        "        <div class=\"message bot\"><p>You too! 😊</p></div></div>\r\n" +
        "\r\n" +
        "    \r\n" +
        "    ";

    #region DI
    [Inject]
    private IStringLocalizer<App> A { get; set; }
    [Inject]
    private NavigationManager NavigationManager { get; set; }
    [Inject]
    Radzen.DialogService DialogService { get; set; }
    [Inject]
    private IConfiguration configuration { get; set; }
    [Inject]
    private IIdentityHandler IdentityHandler { get; set; }
    [Inject]
    private IToastService ToastService { get; set; }
    [Inject]
    private IQueryService QueryService { get; set; }
    [Inject]
    private IAIReportService AIReportService { get; set; }
    [Inject]
    private IJSRuntime JSRuntime { get; set; }
    #endregion DI

    #region Render
    /// <summary>
    /// The sequence numbers are constants tied to each call site, not counters, so Blazor's diffing
    /// can match the same element across renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "chat-container");
        builder.AddMarkupContent(2, SampleChatMarkup);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "chat-input");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "w-100 pb-1 d-flex justify-content-center mb-1");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "input-group");

        builder.OpenComponent<Radzen.Blazor.RadzenTextBox>(9);
        builder.AddComponentParameter(10, "class", "form-control form-control-lg");
        builder.AddComponentParameter(11, "Style", "height:100%;");
        // Bound to IsBusy, so the text box is read-only while Send is running.
        builder.AddComponentParameter(12, "ReadOnly", IsBusy);
        // Fires on every key release; Enter filters for the Enter keys before sending.
        builder.AddComponentParameter(13, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, Enter));
        builder.AddComponentParameter(14, "Placeholder", (string)A["WriteYourQuestionHere"]);
        builder.AddComponentParameter(15, "Value", CurrentMessage.Message);
        // ValueChanged and ValueExpression together give the text box two-way binding to
        // CurrentMessage.Message.
        builder.AddComponentParameter(16, "ValueChanged", EventCallback.Factory.Create<string>(this, value => CurrentMessage.Message = value));
        builder.AddComponentParameter(17, "ValueExpression", (Expression<Func<string>>)(() => CurrentMessage.Message));
        builder.CloseComponent();

        builder.AddMarkupContent(18, "\r\n                ");
        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "form-floating");
        builder.AddAttribute(21, "style", "max-width:300px;");
        builder.OpenComponent<Radzen.Blazor.RadzenDropDown<Guid?>>(22);
        builder.AddComponentParameter(23, "Placeholder", (string)A["SelectChat"]);
        // With clearing disabled, a chosen value cannot be removed from the UI, which SelectReport
        // relies on because it reads SelectedAIReportId.Value.
        builder.AddComponentParameter(24, "AllowClear", false);
        builder.AddComponentParameter(25, "Data", Reports);
        builder.AddComponentParameter(26, "ValueProperty", "Id");
        builder.AddComponentParameter(27, "TextProperty", "Name");
        builder.AddComponentParameter(28, "Style", "width:100%;");
        builder.AddComponentParameter(29, "class", "form-select");
        // The handler ignores the value it is passed; SelectReport reads SelectedAIReportId, which
        // the ValueChanged callback below keeps current.
        builder.AddComponentParameter(30, "Change", EventCallback.Factory.Create<object>(this, OnSelectReportChanged));
        builder.AddComponentParameter(31, "Value", SelectedAIReportId);
        builder.AddComponentParameter(32, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => SelectedAIReportId = value));
        builder.AddComponentParameter(33, "ValueExpression", (Expression<Func<Guid?>>)(() => SelectedAIReportId));
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(34, "\r\n                ");
        builder.OpenElement(35, "button");
        builder.AddAttribute(36, "class", "btn btn-light");
        builder.AddAttribute(37, "type", "button");
        // Clicking the button runs the same Send as pressing Enter in the text box.
        builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Send));
        builder.AddContent(39, A["Send"]);
        builder.AddMarkupContent(40, " <i class=\"ph ph-paper-plane-tilt ms-2\"></i>");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(41, "\r\n            ");
        // Captured speech only replaces the message text; the user still has to send it.
        builder.OpenComponent<Radzen.Blazor.RadzenSpeechToTextButton>(42);
        builder.AddComponentParameter(43, "class", "ms-2");
        builder.AddComponentParameter(44, "Change", EventCallback.Factory.Create<string>(this, OnSpeechCaptured));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        // The waiting modal and the result grid that Send uses.
        builder.OpenComponent<NonClosableModal>(45);
        // Modal stays null until the first render captures it, and Send calls Modal.Open, so
        // sending depends on the component having rendered.
        builder.AddComponentReferenceCapture(46, value => Modal = (NonClosableModal)value);
        builder.CloseComponent();
        builder.OpenComponent<DynamicGridClientSide>(47);
        builder.AddComponentReferenceCapture(48, value => GridClientside = (DynamicGridClientSide)value);
        builder.CloseComponent();
        // Closes the chat-container div opened first, so the modal and the grid render inside it.
        builder.CloseElement();
    }
    #endregion Render

    #region Base Methods
    /// <summary>
    /// The AIReportId parameter takes precedence. For example, with no parameter and three reports,
    /// the first report is selected; with no parameter and no reports, nothing is selected.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        Reports = await AIReportService.GetCurrentUsersReports();
        if (AIReportId.HasValue)
        {
            SelectedAIReportId = AIReportId;
            await SelectReport();
        }
        else if (Reports.Count > 0)
        {
            SelectedAIReportId = Reports[0].Id;
            await SelectReport();
        }
        await LoadWaitingMessages();
    }

    private async Task OnSelectReportChanged()
    {
        await SelectReport();
    }

    private async Task SelectReport()
    {
        // The block and unblock calls bracket the lookup and the parent callback.
        await JSRuntime.InvokeVoidAsync("BlockUI.block");
        // An Id that is not among Reports leaves SelectedReport null. OnReportFilled is then
        // skipped, and Send refuses with the "no chat selected" toast.
        this.SelectedReport = this.Reports.FirstOrDefault(x => x.Id == this.SelectedAIReportId.Value);
        CurrentMessage = new();
        CurrentMessage.IsUser = true;
        if (this.SelectedReport != null)
            await OnReportFilled.InvokeAsync((this.SelectedReport.Name, this.SelectedReport.Id.Value));
        StateHasChanged();
        await JSRuntime.InvokeVoidAsync("BlockUI.unblock");
    }

    /// <summary>
    /// Checks e.Code, the physical key, so both the main Enter key and the keypad Enter send, and
    /// any other key does nothing.
    /// </summary>
    public async Task Enter(KeyboardEventArgs e)
    {
        if (e.Code == "Enter" || e.Code == "NumpadEnter")
        {
            await Send();
        }
    }

    private async Task Send()
    {
        // Clears a flag left by an earlier failure. The two checks below return before IsBusy or
        // the modal are touched, so they need no cleanup.
        CurrentMessage.HasError = false;
        if (!SelectedAIReportId.HasValue || SelectedReport is null)
        {
            ToastService.ShowError(A["YouDidNotSelectChatError"]);
            return;
        }
        if (!CurrentMessage.Message.HasValue())
        {
            ToastService.ShowError(A["YouDidNotWriteQuestionError"]);
            return;
        }
        IsBusy = true;
        await JSRuntime.InvokeVoidAsync("clearAiSteps");
        Modal.Open(Data.Enums.ModalSizeEnum.Small);
        // The integer returned here is passed back unchanged to stopShowingAiWaitingMsgs once the
        // work ends.
        int res = await JSRuntime.InvokeAsync<int>("sendMsgToAi");
        CurrentMessage.GenerationDate = DateTime.Now;
        (ServiceResult<string> ressql, string prompt) = await AIReportService.SendMessage(CurrentMessage.Message, SelectedReport.AIReport.Id.Value);
        // Steps 3 and 4 are set once the service has answered, whatever its result; step 5 is set
        // only after the grid has loaded.
        await JSRuntime.InvokeVoidAsync("setAiStep", 3);
        Thread.Sleep(100);
        await JSRuntime.InvokeVoidAsync("setAiStep", 4);
        if (ressql.Status == Common.ServiceResult.ServiceResultStatusEnum.Success)
        {
            Sql = ressql.Result;
            Prompt = prompt;
            try
            {
                // Caps the rows RunQuery returns at the report's LimitSize.
                Data.ReportDal.Limit limit = new();
                limit.IsHaveLimit = true;
                limit.LimitSize = SelectedReport.AIReport.LimitSize;
                // The SQL text returned by the service is run on the report's own data connection.
                var gridClientsideResult = await QueryService.RunQuery(SelectedReport.AIReport.DataConnectionId.Value, ressql.Result, limit);
                await GridClientside.Load(gridClientsideResult);
                await JSRuntime.InvokeVoidAsync("setAiStep", 5);
            }
            catch (Exception ex)
            {
                // A query or grid failure only shows a toast; the code after the if/else still
                // stops the messages, closes the modal and clears IsBusy.
                ToastService.ShowError(A["AIServiceGeneratedIncorrectAnswerError"]);
                IsBusy = false;
            }
        }
        else
        {
            // A failed service result shows no toast; the error is recorded on CurrentMessage
            // using the service's message.
            CurrentMessage.HasError = true;
            CurrentMessage.ErrorMessage = ressql.Message;
        }
        // Every path that gets past the checks reaches this point: success, a caught query
        // failure, or a service error.
        await JSRuntime.InvokeVoidAsync("stopShowingAiWaitingMsgs", res);
        Modal.Close();
        IsBusy = false;
        // Re-renders so the text box leaves read-only mode and the grid shows the new rows.
        StateHasChanged();
    }

    private async Task OnSpeechCaptured(string value)
    {
        // Replaces, not appends, any typed text.
        CurrentMessage.Message = value;
        await Task.CompletedTask;
    }

    private async Task LoadWaitingMessages()
    {
        // Uses the Turkish postfix only when the current culture name equals Culture_TR; every
        // other culture gets an empty postfix.
        MessagesPostfix = (CultureInfo.CurrentCulture.Name == Common.Constants.Culture_TR ? Common.Constants.tr + "." : string.Empty);
        // Each call passes the same key both as the JavaScript identifier and as the first format
        // argument of AskToAIMessagesPath.
        await JSRuntime.InvokeVoidAsync("loadAskToAiWaitingMsgs", "030", string.Format(Common.Constants.AskToAIMessagesPath, "030", MessagesPostfix));
        await JSRuntime.InvokeVoidAsync("loadAskToAiWaitingMsgs", "060", string.Format(Common.Constants.AskToAIMessagesPath, "060", MessagesPostfix));
        await JSRuntime.InvokeVoidAsync("loadAskToAiWaitingMsgs", "120", string.Format(Common.Constants.AskToAIMessagesPath, "120", MessagesPostfix));
    }
    #endregion Base Methods

    #region Methods
    private void LoadClientsideGridReport()
    {
    }
    #endregion Methods
}
