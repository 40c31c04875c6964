/*
 * Admin settings page that lists AI model configurations and edits them in a modal form, with the
 * whole UI built by hand in a render tree. On initialization it decides whether the
 * super-admin-only global-model checkbox is shown, then loads the model list; until the list
 * arrives, the table area shows a loading message. The Add and Edit buttons call OpenPopup, which
 * replaces the shared ViewModel with a blank or fetched record and sets IsUpdate before opening
 * the captured modal. Every form input reads and writes that ViewModel. A valid submit runs Save,
 * which persists through the report service and patches the in-memory List rather than reloading
 * it. Delete asks for browser confirmation before removing the record and its row.
 */
using System.Linq.Expressions;
using Blazored.FluentValidation;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Extensions.Localization;
using Bridatec.Common;
using Bridatec.Common.ServiceResult;
using Bridatec.Data.ViewModels;
using Bridatec.Data.Enums;
using Bridatec.Pages.Components;
using Bridatec.Resources;
using Bridatec.Services;
using Bridatec.Utils;
using Bridatec.Utils.Identity;

namespace Bridatec.Pages.Settings
{
    /// <summary>
    /// The policy guards the whole component, so every part of the page, including the modal, is
    /// available only to callers that satisfy it.
    /// </summary>
    [Authorize(Policy = "AdminOnly")]
    [Route("/settings/aimodels")]
    public class AIModels : ComponentBase
    {
        /// <summary>
        /// A supplies shared application strings such as button captions, and L supplies the
        /// strings specific to this page.
        /// </summary>
        [Inject] IStringLocalizer<Resources.App> A { get; set; }
        [Inject] IStringLocalizer<Resources.Pages.Settings.AIModels> L { get; set; }
        [Inject] IIdentityHandler IdentityHandler { get; set; }
        [Inject] IToastService ToastService { get; set; }
        [Inject] IAIReportService AIReportService { get; set; }
        [Inject] IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// The modal form binds to this property, not to a fixed instance, so OpenPopup can swap in
        /// another record. When EditForm receives a different Model, it builds a new EditContext,
        /// which also clears earlier validation messages.
        /// </summary>
        AIModelViewModel ViewModel { get; set; } = new AIModelViewModel();

        /// <summary>
        /// Stays null until OnInitializedAsync finishes loading. The render code tells null (still
        /// loading) apart from an empty list (no records).
        /// </summary>
        private List<AIModelViewModel> List { get; set; }
        /// <summary>
        /// Filled by the reference capture in BuildRenderTree, so it is null until the first render
        /// has run. OpenPopup, Save and Delete all rely on it being set by then.
        /// </summary>
        private Bridatec.Pages.Components.Modal Modal { get; set; }
        /// <summary>
        /// Set by OpenPopup and read by Save to decide whether the saved record replaces an
        /// existing row or is appended as a new one.
        /// </summary>
        private bool IsUpdate { get; set; }
        private bool IsSuperAdmin { get; set; }
        /// <summary>
        /// When true, the page shows the super-admin controls without checking the user's roles.
        /// </summary>
        [Parameter] public bool SetAsSuperAdmin { get; set; }

        /// <summary>
        /// The modal, header and content blocks share this one builder. Their sequence numbers
        /// therefore use separate ranges (0–3, 10–20, 30–95) so that Blazor's diff, which matches
        /// frames by sequence, never confuses them.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Bridatec.Pages.Components.Modal>(0);
            // Title and Body are passed as render fragments, so they are re-run each time the
            // modal renders and always reflect the current ViewModel.
            builder.AddComponentParameter(1, "Title", (RenderFragment)BuildModalTitle);
            builder.AddComponentParameter(2, "Body", (RenderFragment)BuildModalBody);
            builder.AddComponentReferenceCapture(3, component => Modal = (Bridatec.Pages.Components.Modal)component);
            builder.CloseComponent();

            BuildPageHeader(builder);
            BuildPageContent(builder);
        }

        private void BuildModalTitle(RenderTreeBuilder builder)
        {
            // The non-breaking space keeps a visible gap between the page title and the emphasized
            // suffix, which ordinary whitespace between the two content frames would not ensure.
            builder.AddContent(0, L["Title"]);
            builder.AddContent(1, "\u00A0");
            builder.OpenElement(2, "em");
            builder.AddContent(3, A["AddEdit"]);
            builder.CloseElement();
        }

        private void BuildModalBody(RenderTreeBuilder builder)
        {
            builder.OpenComponent<EditForm>(0);
            builder.AddComponentParameter(1, "Model", ViewModel);
            // Save runs only after every validator attached to the form's EditContext reports no
            // errors. An invalid submit leaves the modal open with messages shown.
            builder.AddComponentParameter(2, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, Save));
            // The EditContext argument is ignored. The fragment always renders BuildForm, which
            // reads the ViewModel property directly.
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment<EditContext>)(context => BuildForm));
            builder.CloseComponent();
        }

        private void BuildForm(RenderTreeBuilder builder)
        {
            // Attaches FluentValidation rules for the model to the cascading EditContext, and the
            // ValidationSummary that follows lists their messages above the fields.
            builder.OpenComponent<FluentValidationValidator>(0);
            builder.CloseComponent();
            builder.OpenComponent<ValidationSummary>(1);
            builder.CloseComponent();

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "form-group mb-3");
            builder.OpenElement(4, "label");
            builder.AddAttribute(5, "class", "form-label required");
            builder.AddContent(6, L["AIService"]);
            builder.CloseElement();
            // A nullable Guid lets the empty Choose option map to null. Picking it sets
            // AIConnectionSourceCodeId to null, and picking a provider option parses that option's
            // value string back into its Guid.
            builder.OpenComponent<InputSelect<Guid?>>(7);
            builder.AddComponentParameter(8, "class", "form-select");
            builder.AddComponentParameter(9, "Value", ViewModel.AIConnectionSourceCodeId);
            builder.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<Guid?>(this, value => ViewModel.AIConnectionSourceCodeId = value));
            // Value, ValueChanged and ValueExpression together are what a @bind-Value would
            // produce. The expression names the model field, so validation messages for
            // AIConnectionSourceCodeId attach to this input.
            builder.AddComponentParameter(11, "ValueExpression", (Expression<Func<Guid?>>)(() => ViewModel.AIConnectionSourceCodeId));
            builder.AddComponentParameter(12, "ChildContent", (RenderFragment)BuildSourceOptions);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "form-group mb-3");
            builder.OpenElement(15, "label");
            builder.AddAttribute(16, "class", "form-label required");
            builder.AddContent(17, A["Name"]);
            builder.CloseElement();
            builder.OpenComponent<InputText>(18);
            builder.AddComponentParameter(19, "autocomplete", "off");
            builder.AddComponentParameter(20, "class", "form-control");
            builder.AddComponentParameter(21, "Value", ViewModel.Name);
            builder.AddComponentParameter(22, "ValueChanged", EventCallback.Factory.Create<string>(this, value => ViewModel.Name = value));
            builder.AddComponentParameter(23, "ValueExpression", (Expression<Func<string>>)(() => ViewModel.Name));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "form-group mb-3");
            builder.OpenElement(26, "label");
            builder.AddAttribute(27, "class", "form-label required");
            builder.AddContent(28, L["ProgrammaticName"]);
            builder.CloseElement();
            builder.OpenComponent<InputText>(29);
            builder.AddComponentParameter(30, "autocomplete", "off");
            builder.AddComponentParameter(31, "class", "form-control");
            builder.AddComponentParameter(32, "Value", ViewModel.ProgrammaticName);
            builder.AddComponentParameter(33, "ValueChanged", EventCallback.Factory.Create<string>(this, value => ViewModel.ProgrammaticName = value));
            builder.AddComponentParameter(34, "ValueExpression", (Expression<Func<string>>)(() => ViewModel.ProgrammaticName));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "form-group mb-3");
            builder.OpenElement(37, "label");
            builder.AddAttribute(38, "class", "form-label required");
            builder.AddContent(39, L["TokenLimit"]);
            builder.CloseElement();
            // Bound as a plain int, so the field never holds null. Text that does not parse as an
            // integer leaves TokenLimit unchanged and adds a parse error to the EditContext.
            builder.OpenComponent<InputNumber<int>>(40);
            builder.AddComponentParameter(41, "autocomplete", "off");
            builder.AddComponentParameter(42, "class", "form-control");
            builder.AddComponentParameter(43, "Value", ViewModel.TokenLimit);
            builder.AddComponentParameter(44, "ValueChanged", EventCallback.Factory.Create<int>(this, value => ViewModel.TokenLimit = value));
            builder.AddComponentParameter(45, "ValueExpression", (Expression<Func<int>>)(() => ViewModel.TokenLimit));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "form-group mb-3");
            builder.OpenElement(48, "label");
            builder.AddAttribute(49, "class", "form-label required");
            builder.AddContent(50, L["PromptTemplate"]);
            builder.CloseElement();
            builder.OpenComponent<InputTextArea>(51);
            builder.AddComponentParameter(52, "autocomplete", "off");
            builder.AddComponentParameter(53, "class", "form-control");
            // The rows value passes through to the rendered textarea, giving the prompt template a
            // ten-line editing area.
            builder.AddComponentParameter(54, "rows", "10");
            builder.AddComponentParameter(55, "Value", ViewModel.PromptTemplate);
            builder.AddComponentParameter(56, "ValueChanged", EventCallback.Factory.Create<string>(this, value => ViewModel.PromptTemplate = value));
            builder.AddComponentParameter(57, "ValueExpression", (Expression<Func<string>>)(() => ViewModel.PromptTemplate));
            builder.CloseComponent();
            builder.CloseElement();

            // Only super admins, whether by role or by the SetAsSuperAdmin parameter, see the
            // global-model checkbox. For everyone else, IsGlobalModel keeps whatever value the
            // ViewModel already has.
            if (IsSuperAdmin)
            {
                builder.OpenElement(58, "div");
                builder.AddAttribute(59, "class", "mb-3");
                builder.OpenElement(60, "label");
                builder.AddAttribute(61, "class", "form-check form-check-inline");
                builder.OpenComponent<InputCheckbox>(62);
                builder.AddComponentParameter(63, "class", "form-check-input");
                // Disabled once the record has an Id, so in this form the global flag can be
                // changed only while creating a model, not when editing one.
                builder.AddComponentParameter(64, "disabled", ViewModel.Id.HasValue);
                builder.AddComponentParameter(65, "Value", ViewModel.IsGlobalModel);
                builder.AddComponentParameter(66, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => ViewModel.IsGlobalModel = value));
                builder.AddComponentParameter(67, "ValueExpression", (Expression<Func<bool>>)(() => ViewModel.IsGlobalModel));
                builder.CloseComponent();
                builder.OpenElement(68, "span");
                builder.AddAttribute(69, "class", "form-check-label");
                builder.AddContent(70, L["IsGlobalModel"]);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(71, "div");
            builder.AddAttribute(72, "class", "form-footer text-end");
            builder.OpenElement(73, "button");
            // The button type keeps this from submitting the form, so Cancel closes the modal
            // without validation or saving.
            builder.AddAttribute(74, "type", "button");
            builder.AddAttribute(75, "class", "btn btn-light me-1");
            builder.AddAttribute(76, "data-dismiss", "modal");
            builder.AddAttribute(77, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Modal.Close()));
            builder.AddContent(78, A["Cancel"]);
            builder.CloseElement();
            // A record that has not been saved has no Id, so the Delete button appears only when
            // editing an existing model.
            if (ViewModel.Id.HasValue)
            {
                builder.OpenElement(79, "button");
                builder.AddAttribute(80, "class", "btn btn-danger me-1");
                builder.AddAttribute(81, "type", "button");
                // ViewModel.Id is read when the button is clicked, not when it is rendered, so the
                // delete uses the record currently bound to the form.
                builder.AddAttribute(82, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(ViewModel.Id.Value)));
                builder.AddContent(83, A["Delete"]);
                builder.CloseElement();
            }
            // This is the only submit control, so it is what triggers EditForm validation and then
            // Save.
            builder.OpenElement(84, "input");
            builder.AddAttribute(85, "type", "submit");
            builder.AddAttribute(86, "class", "btn btn-primary");
            builder.AddAttribute(87, "value", (string)A["Save"]);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Option values are the connection sources' Id strings, so the Guid? select can parse the
        /// chosen option straight back into AIConnectionSourceCodeId.
        /// </summary>
        private void BuildSourceOptions(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "option");
            // This overload writes the attribute with no value, so the Choose option submits an
            // empty string, which the nullable select turns into null.
            builder.AddAttribute(1, "value");
            builder.AddContent(2, A["Choose"]);
            builder.CloseElement();

            builder.OpenElement(3, "option");
            builder.AddAttribute(4, "value", Bridatec.Data.Enums.Enums.ConnectionSource.GoogleAI.Id.ToString());
            builder.AddContent(5, "Google");
            builder.CloseElement();

            builder.OpenElement(6, "option");
            builder.AddAttribute(7, "value", Bridatec.Data.Enums.Enums.ConnectionSource.OpenAI.Id.ToString());
            builder.AddContent(8, "OpenAI");
            builder.CloseElement();

            builder.OpenElement(9, "option");
            builder.AddAttribute(10, "value", Bridatec.Data.Enums.Enums.ConnectionSource.Ollama.Id.ToString());
            builder.AddContent(11, "Ollama");
            builder.CloseElement();
        }

        private void BuildPageHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "page-header");
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "page-header-content d-lg-flex");
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "d-flex");
            builder.OpenElement(16, "h4");
            builder.AddAttribute(17, "class", "page-title mb-0");
            builder.AddContent(18, "Bridatec ");
            builder.AddContent(19, A["Settings"]);
            builder.CloseElement();
            // Static markup for the small-screen collapse toggle of the header area; it carries no
            // Blazor event handlers.
            builder.AddMarkupContent(20, "<a href=\"#page_header\" class=\"btn btn-light align-self-center collapsed d-lg-none border-transparent rounded-pill p-0 ms-auto\" data-bs-toggle=\"collapse\"><i class=\"ph ph-caret-down collapsible-indicator ph-sm m-1\"></i></a>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildPageContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "content pt-0");
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "row");
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "col-lg-12");
            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "card card-body");
            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "d-lg-flex");
            // The settings navigation renders beside this page's content inside the same flex row.
            builder.OpenComponent<SettingsMenu>(40);
            builder.CloseComponent();
            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "tab-content flex-lg-fill");
            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "tab-pane active show");
            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "row");

            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "col-12 text-end mb-3");
            builder.OpenElement(49, "a");
            builder.AddAttribute(50, "href", "javascript:;");
            builder.AddAttribute(51, "class", "btn btn-primary btn-icon h-32px rounded-pill");
            // Passing null makes OpenPopup start a blank record with IsUpdate false, so the next
            // Save appends a new row.
            builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenPopup(null)));
            builder.AddMarkupContent(53, "<i class=\"ph ph-user-circle-plus me-2\"></i>");
            builder.OpenElement(54, "span");
            builder.AddContent(55, A["AddNew"]);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(56, "div");
            builder.AddAttribute(57, "class", "col-xl-12");
            builder.OpenElement(58, "div");
            builder.AddAttribute(59, "class", "card");
            builder.OpenElement(60, "div");
            builder.AddAttribute(61, "class", "card-header");
            builder.OpenElement(62, "h6");
            builder.AddAttribute(63, "class", "mb-0");
            builder.AddContent(64, L["Title"]);
            builder.CloseElement();
            builder.CloseElement();

            // There are three display states: null means loading is still in progress, an empty
            // list means the service returned no models, and anything else renders the table.
            if (List == null)
            {
                builder.OpenElement(65, "p");
                builder.AddAttribute(66, "class", "empty");
                builder.OpenElement(67, "em");
                builder.AddContent(68, A["Loading"]);
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (List.Count == 0)
            {
                builder.OpenElement(69, "p");
                builder.AddAttribute(70, "class", "empty");
                builder.AddContent(71, A["NoRecordsFound"]);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(72, "div");
                builder.AddAttribute(73, "class", "table-responsive");
                builder.OpenElement(74, "table");
                builder.AddAttribute(75, "class", "table text-nowrap");
                builder.OpenElement(76, "thead");
                builder.OpenElement(77, "tr");
                builder.OpenElement(78, "th");
                builder.AddContent(79, A["Name"]);
                builder.CloseElement();
                builder.OpenElement(80, "th");
                builder.AddContent(81, A["Source"]);
                builder.CloseElement();
                builder.AddMarkupContent(82, "<th class=\"text-center\" style=\"width: 20px;\"></th>");
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(83, "tbody");
                // Each row reuses sequence numbers 84–95. Without a key, Blazor matches rows by
                // position, so removing a middle item re-renders the rows after it.
                foreach (var item in List)
                {
                    builder.OpenElement(84, "tr");
                    builder.OpenElement(85, "td");
                    builder.AddContent(86, item.Name);
                    builder.CloseElement();
                    builder.OpenElement(87, "td");
                    builder.AddContent(88, item.AIConnectionSourceCodeDisplayName);
                    builder.CloseElement();
                    builder.OpenElement(89, "td");
                    builder.OpenElement(90, "div");
                    builder.AddAttribute(91, "class", "btn-list float-end");
                    builder.OpenElement(92, "button");
                    // The lambda captures this iteration's item, so each Edit button opens its own
                    // record by Id.
                    builder.AddAttribute(93, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenPopup(item.Id)));
                    builder.AddAttribute(94, "class", "btn btn-sm btn-outline-info");
                    builder.AddContent(95, A["Edit"]);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // These ten calls close, in reverse order, the elements opened at sequences 30, 32,
            // 34, 36, 38, 41, 43, 45, 56 and 58, which are still open after the table branch.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            // The parameter takes precedence. Only when it is false does the identity handler's
            // role check for the admin role decide super-admin status.
            if (SetAsSuperAdmin) { IsSuperAdmin = true; } else { IsSuperAdmin = IdentityHandler.IsHaveARole(Common.Constants.AdminRole); }
            // Rendering can happen while this await is pending, which is when the null List shows
            // the loading message.
            List = await AIReportService.GetModelList<AIModelViewModel>();
        }

        public async Task OpenPopup(Guid? id)
        {
            // Editing fetches the record from the service by Id instead of reusing the list row.
            // The form therefore edits its own copy, and the row changes only if Save succeeds.
            ViewModel = id.HasValue ? await AIReportService.GetModel(id.Value) : new AIModelViewModel();
            IsUpdate = id.HasValue;
            // ViewModel and IsUpdate are set before the modal opens, so the form's first render
            // already shows the chosen record.
            Modal.Open("modal-lg");
        }

        private async Task Save()
        {
            // The whole ViewModel is sent, including its source-specific templates collection, and
            // the returned result carries the saved record.
            var result = await AIReportService.SaveModel(ViewModel);

            if (result.Status == ServiceResultStatusEnum.Succeed)
            {
                if (IsUpdate)
                {
                    // Rows are matched by the Id returned from the service. For example, if the
                    // saved Id sits at index 2, that row is replaced; if no row matches, FindIndex
                    // returns -1 and the list is left unchanged.
                    var index = List.FindIndex(x => x.Id == result.Result.Id);
                    if (index != -1)
                    {
                        List[index] = result.Result;
                    }
                }
                else
                {
                    // The returned object is appended, not the form's ViewModel, so the new row
                    // carries whatever the service filled in, such as the Id.
                    List.Add(result.Result);
                }

                // The modal closes only on success. On failure it stays open with the entered
                // values, and the service message appears as an error toast.
                Modal.Close();
                ToastService.ShowSuccess(A["SuccessMessage"]);
            }
            else
            {
                ToastService.ShowError(result.Message);
            }
        }

        private async Task Delete(Guid id)
        {
            // This calls the browser's confirm dialog through JS interop. Cancelling returns false
            // and stops the method before any service call.
            var isConfirm = await JSRuntime.InvokeAsync<bool>("confirm", A["Confirm"].Value);

            if (!isConfirm) return;

            var result = await AIReportService.DeleteModel(id);

            if (result.Status == ServiceResultStatusEnum.Succeed)
            {
                // Removes every row whose Id matches, so the table updates without reloading, and
                // then closes the modal that held the deleted record.
                List.RemoveAll(x => x.Id == id);
                Modal.Close();
            }
            else
            {
                ToastService.ShowError(result.Message);
            }
        }

        public void AddOption()
        {
            // Appends a blank source-specific template to the model currently open in the modal.
            // It is persisted only when Save later sends the ViewModel.
            ViewModel.AIModelSourceSpesificTemplates.Add(new AIModelSourceSpesificTemplateViewModel());
        }

        public void RemoveOption(AIModelSourceSpesificTemplateViewModel item)
        {
            // Removes the given template from the open model's collection. As with AddOption,
            // nothing is stored until the next successful Save.
            ViewModel.AIModelSourceSpesificTemplates.Remove(item);
        }
    }
}
