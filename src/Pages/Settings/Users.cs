/*
 * An admin-only Blazor page lists the tenant's users in a table and edits one user at a time in a
 * modal form, with its markup built by hand through RenderTreeBuilder. OnInitializedAsync loads
 * the user list and the report parameter list. OpenPopup fills the shared User model and opens the
 * form, and Save or Delete then patch UserList in place, so the table updates without a reload. A
 * second modal shows freshly generated two-factor recovery codes. Grid handlers keep
 * UserParameters in step with the parameter rows that are stored through ReportParameterService.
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
using Microsoft.Extensions.Options;
using Bridatec.Common.ServiceResult;
using Bridatec.Data.Pocos;
using Bridatec.Data.ViewModels;
using Bridatec.Resources;
using Bridatec.Services;
using Bridatec.Utils;
using Radzen.Blazor;

namespace Bridatec.Pages.Settings
{
    /// <summary>
    /// Reached at /users and limited to callers that satisfy the AdminOnly policy; all state lives
    /// in this component instance.
    /// </summary>
    [Route("/users")]
    [Authorize(Policy = "AdminOnly")]
    public class Users : ComponentBase
    {
        /// <summary>
        /// Two localizers: A holds shared app texts such as button captions, and L holds texts
        /// specific to this page.
        /// </summary>
        [Inject]
        private IStringLocalizer<App> A { get; set; }

        [Inject]
        private IStringLocalizer<global::Bridatec.Resources.Pages.Users> L { get; set; }

        /// <summary>
        /// Supplies the Truncate flag used by OpenPopup and the flag that shows the integrated user
        /// id field.
        /// </summary>
        [Inject]
        private IOptions<AppSettings> options { get; set; }

        [Inject]
        private IToastService ToastService { get; set; }

        [Inject]
        private IReportParameterService ReportParameterService { get; set; }

        [Inject]
        private IUserService UserService { get; set; }

        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// Starts as an empty list so the recovery-code modal, rendered on every pass, has
        /// something to iterate before any codes are generated.
        /// </summary>
        private IEnumerable<string> RecoveryCodes { get; set; } = new List<string>();
        /// <summary>
        /// Stays null until OnInitializedAsync finishes; RenderUserTable shows the loading text
        /// while it is null.
        /// </summary>
        private List<UserViewModel> UserList { get; set; }
        private RadzenDataGrid<UserParameterViewModel> UserParameterGrid;
        /// <summary>
        /// The single model bound to the user form; OpenPopup replaces it, and the form fields
        /// write straight into it.
        /// </summary>
        private UserViewModel User { get; set; } = new UserViewModel();
        /// <summary>
        /// Filled by the reference captures in BuildRenderTree, so these are null until the first
        /// render has run.
        /// </summary>
        private Components.Modal Modal { get; set; }
        private Components.Modal ModalParameter { get; set; }
        private Components.Modal ModalRecoveryCodes { get; set; }
        /// <summary>
        /// Holds the parameter rows known to be stored; DeleteRow uses membership in this list to
        /// tell stored rows from unsaved inserts.
        /// </summary>
        private IList<UserParameterViewModel>? UserParameters { get; set; }

        /// <summary>
        /// Set by OpenPopup and read by Save to choose between replacing a list entry and appending
        /// one.
        /// </summary>
        private bool IsUpdate { get; set; }

        /// <summary>
        /// The two loads run one after the other, and the table stays in its loading state until
        /// the user list is assigned.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            UserList = await UserService.GetList<UserViewModel>();
            UserParameters = await ReportParameterService.GetUserParameterList();
        }

        /// <summary>
        /// A null id opens a blank model in create mode, and a value loads that user from the
        /// service for editing.
        /// </summary>
        public async Task OpenPopup(Guid? userId)
        {
            var user = userId.HasValue ? await UserService.Get(userId.Value) : new UserViewModel();

            // When Truncate is off, a tenant owner cannot be opened: the error toast shows, User
            // and IsUpdate keep their previous values and the modal stays closed.
            if (!options.Value.Truncate && user.TenantOwner)
            {
                ToastService.ShowError(L["TenantOwnerEditForbiddenError"]);
                return;
            };

            User = user;
            IsUpdate = userId.HasValue;

            // Modal comes from the reference capture, so this needs the component to have rendered
            // once.
            Modal.Open("modal-lg");
        }

        public void OpenParameterPopup()
        {
            ModalParameter.Open("modal-lg");
        }

        /// <summary>
        /// Each call asks the service for a new set of codes for the user and then shows them in
        /// the recovery-code modal.
        /// </summary>
        public async Task OpenRecoveryCodesPopup(Guid id)
        {
            RecoveryCodes = await UserService.GenerateTwoFactoreAuthRecoveryCodes(id);
            ModalRecoveryCodes.Open("modal-lg");
            // Requests a render so the modal body iterates the newly assigned RecoveryCodes.
            StateHasChanged();
        }

        /// <summary>
        /// Runs only through the form's OnValidSubmit, so validation has already passed when the
        /// service is called.
        /// </summary>
        private async Task Save()
        {
            var result = await UserService.Save(User);

            if (result.Status == ServiceResultStatusEnum.Ok)
            {
                if (IsUpdate)
                {
                    // The entry is matched by the id of the saved result; if no entry matches
                    // (index -1), the list is left as it is.
                    int index = UserList.FindIndex(x => x.Id == result.Result.Id);
                    if (index != -1)
                    {
                        UserList[index] = result.Result;
                    }
                }
                else
                {
                    UserList.Add(result.Result);
                }

                // The modal closes only on success; on error it stays open with the typed values
                // so the user can correct them.
                Modal.Close();

                ToastService.ShowSuccess(A["SuccessMessage"]);
            }
            else
            {
                ToastService.ShowError(result.Message);
            }
        }

        /// <summary>
        /// Called from the form's Delete button, which is rendered only for a user that has an id.
        /// </summary>
        private async Task Delete(Guid id)
        {
            // Uses the browser's confirm dialog through JS interop; it returns false when the user
            // cancels, and then nothing is sent.
            bool confirm = await JSRuntime.InvokeAsync<bool>("confirm", A["Confirm"].Value);
            if (!confirm)
            {
                return;
            }

            var result = await UserService.Delete(id);

            if (result.Status == ServiceResultStatusEnum.Ok)
            {
                // Removes every entry with this id, so the table row disappears without reloading
                // the list.
                UserList.RemoveAll(x => x.Id == id);
                Modal.Close();
            }
            else
            {
                ToastService.ShowError(result.Message);
            }
        }

        /// <summary>
        /// Puts the given row of the parameter grid into edit mode; the grid reference must be set
        /// before these row handlers run.
        /// </summary>
        private void EditRow(UserParameterViewModel vm)
        {
            UserParameterGrid.EditRow(vm);
        }

        /// <summary>
        /// Persists an edited parameter row; only the Error status is acted on, so any other status
        /// leaves the edited values in place.
        /// </summary>
        private async Task OnUpdateRow(UserParameterViewModel vm)
        {
            var result = await ReportParameterService.SaveUserParameter(vm);

            if (result.Status == ServiceResultStatusEnum.Error)
            {
                ToastService.ShowError(result.Message);
                // Before the edit is cancelled, the row's name is set from the result the service
                // returned with the error.
                vm.Name = result.Result.Name;
                UserParameterGrid.CancelEditRow(vm);
            }
        }

        /// <summary>
        /// Commits the row's edit through the grid rather than by calling the service directly.
        /// </summary>
        private void SaveRow(UserParameterViewModel vm)
        {
            UserParameterGrid.UpdateRow(vm);
        }

        private void CancelEdit(UserParameterViewModel vm)
        {
            UserParameterGrid.CancelEditRow(vm);
        }

        /// <summary>
        /// A row found in UserParameters is already stored and needs confirmation and a service
        /// delete; any other row is an unsaved insert and only has its edit cancelled, which drops
        /// it.
        /// </summary>
        private async Task DeleteRow(UserParameterViewModel vm)
        {
            if (UserParameters.Contains(vm))
            {
                bool confirm = await JSRuntime.InvokeAsync<bool>("confirm", A["Confirm"].Value);
                if (!confirm)
                {
                    // Cancelling the confirm also ends edit mode so the row does not stay open.
                    UserParameterGrid.CancelEditRow(vm);
                    return;
                }

                // The row is removed locally and the grid reloaded after the service call, so the
                // grid shows the list without it.
                await ReportParameterService.DeleteUserParameter(vm.Id.Value);
                UserParameters.Remove(vm);
                await UserParameterGrid.Reload();
            }
            else
            {
                UserParameterGrid.CancelEditRow(vm);
            }
        }

        /// <summary>
        /// The new empty row exists only inside the grid until OnCreateRow stores it and adds it to
        /// UserParameters.
        /// </summary>
        private void InsertRow()
        {
            UserParameterGrid.InsertRow(new UserParameterViewModel());
        }

        /// <summary>
        /// Persists a newly inserted grid row; on error the insert is cancelled and the row never
        /// joins UserParameters.
        /// </summary>
        private async Task OnCreateRow(UserParameterViewModel vm)
        {
            var result = await ReportParameterService.SaveUserParameter(vm);

            if (result.Status == ServiceResultStatusEnum.Error)
            {
                ToastService.ShowError(result.Message);
                UserParameterGrid.CancelEditRow(vm);
            }
            else
            {
                // The stored row joins UserParameters with its id, so it can be deleted later.
                vm.Id = result.Result.Id;
                UserParameters.Add(vm);
                await UserParameterGrid.Reload();
            }
        }

        /// <summary>
        /// Adds an empty parameter entry to the user being edited; nothing is stored until the form
        /// is saved.
        /// </summary>
        public void AddOption()
        {
            User.UserParameters.Add(new UserParameterUserViewModel());
        }

        /// <summary>
        /// Removes the given entry from the edited user's parameter list; the change is stored only
        /// when the form is saved.
        /// </summary>
        public void RemoveOption(UserParameterUserViewModel item)
        {
            User.UserParameters.Remove(item);
        }

        /// <summary>
        /// The two modals are emitted first so their reference captures fill Modal and
        /// ModalRecoveryCodes on the first render. The page header and the table each get their own
        /// region, which gives every helper a separate sequence-number space so each can start its
        /// numbers at 0.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Components.Modal>(0);
            builder.AddComponentParameter(1, "Title", new RenderFragment(RenderUserModalTitle));
            builder.AddComponentParameter(2, "Body", new RenderFragment(RenderUserModalBody));
            // Stores the rendered Modal instance so OpenPopup, Save and Delete can open and close
            // it.
            builder.AddComponentReferenceCapture(3, value => Modal = (Components.Modal)value);
            builder.CloseComponent();

            builder.OpenComponent<Components.Modal>(4);
            // Unlike the user modal, this one receives an explicit Id parameter.
            builder.AddComponentParameter(5, "Id", "twfrcModal");
            builder.AddComponentParameter(6, "Title", new RenderFragment(b => b.AddContent(0, L["TFARecoveryCodesTitle"])));
            builder.AddComponentParameter(7, "Body", new RenderFragment(RenderRecoveryCodesBody));
            builder.AddComponentParameter(8, "Footer", new RenderFragment(RenderRecoveryCodesFooter));
            builder.AddComponentReferenceCapture(9, value => ModalRecoveryCodes = (Components.Modal)value);
            builder.CloseComponent();

            builder.OpenRegion(10);
            RenderPageHeader(builder);
            builder.CloseRegion();

            builder.OpenRegion(11);
            RenderUserTable(builder);
            builder.CloseRegion();
        }

        /// <summary>
        /// Puts a non-breaking space between the page title and the emphasized add/edit caption so
        /// they never wrap apart.
        /// </summary>
        private void RenderUserModalTitle(RenderTreeBuilder builder)
        {
            builder.AddContent(0, L["Title"]);
            builder.AddContent(1, "\u00A0");
            builder.OpenElement(2, "em");
            builder.AddContent(3, A["AddEdit"]);
            builder.CloseElement();
        }

        /// <summary>
        /// The EditForm binds to User and calls Save on valid submit; a new edit context follows
        /// when OpenPopup assigns a different model instance.
        /// </summary>
        private void RenderUserModalBody(RenderTreeBuilder builder)
        {
            builder.OpenComponent<EditForm>(0);
            builder.AddComponentParameter(1, "Model", User);
            builder.AddComponentParameter(2, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, Save));
            // The child content ignores the EditContext argument, and the fields read and write
            // User directly.
            builder.AddComponentParameter(3, "ChildContent", new RenderFragment<EditContext>(context => RenderUserFormFields));
            builder.CloseComponent();
        }

        /// <summary>
        /// The FluentValidation component attaches validation to the surrounding EditForm, and
        /// ValidationSummary lists its messages.
        /// </summary>
        private void RenderUserFormFields(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FluentValidationValidator>(0);
            builder.CloseComponent();
            builder.OpenComponent<ValidationSummary>(1);
            builder.CloseComponent();

            // The id line and the Delete button appear only for an existing user, as they depend
            // on User.Id.
            if (User.Id.HasValue)
            {
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "mb-3");
                builder.AddMarkupContent(4, "<strong>Id:</strong> ");
                builder.AddContent(5, User.Id);
                builder.CloseElement();
            }

            builder.OpenRegion(6);
            RenderTextField(builder, A["NameSurname"], User.NameSurname, value => User.NameSurname = value, () => User.NameSurname);
            builder.CloseRegion();

            builder.OpenRegion(7);
            RenderTextField(builder, A["Email"], User.Email, value => User.Email = value, () => User.Email);
            builder.CloseRegion();

            // When editing, a hint from L appears under the password field; for a new user the
            // hint is null and no hint element is written.
            builder.OpenRegion(8);
            RenderTextField(builder, A["Password"], User.Password, value => User.Password = value, () => User.Password,
                User.Id.HasValue ? L["ChangePasswordMessage"].Value : null);
            builder.CloseRegion();

            builder.OpenRegion(9);
            RenderCheckbox(builder, A["IsAdmin"], User.IsTenantAdmin, value => User.IsTenantAdmin = value, () => User.IsTenantAdmin);
            builder.CloseRegion();

            builder.OpenRegion(10);
            RenderCheckbox(builder, A["IsActive"], User.IsActive, value => User.IsActive = value, () => User.IsActive);
            builder.CloseRegion();

            // The integrated user id field is rendered only when this setting is on; otherwise the
            // property is not shown.
            if (options.Value.LoginOutsideWithIntegratedUserIdEnabled)
            {
                builder.OpenRegion(11);
                RenderTextField(builder, A["IntegratedUserId"], User.IntegrationUserId, value => User.IntegrationUserId = value, () => User.IntegrationUserId);
                builder.CloseRegion();
            }

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "form-footer text-end");

            builder.OpenElement(14, "button");
            builder.AddAttribute(15, "type", "button");
            builder.AddAttribute(16, "class", "btn btn-light me-1");
            builder.AddAttribute(17, "data-dismiss", "modal");
            // Cancel only closes the modal; typed values stay in User until the next OpenPopup
            // replaces it.
            builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Modal.Close()));
            builder.AddContent(19, A["Cancel"]);
            builder.CloseElement();

            if (User.Id.HasValue)
            {
                builder.OpenElement(20, "button");
                builder.AddAttribute(21, "class", "btn btn-danger me-1");
                builder.AddAttribute(22, "type", "button");
                builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delete(User.Id.Value)));
                builder.AddContent(24, A["Delete"]);
                builder.CloseElement();
            }

            // A submit input, so clicking it submits the EditForm, which calls Save only if
            // validation passes.
            builder.OpenElement(25, "input");
            builder.AddAttribute(26, "type", "submit");
            builder.AddAttribute(27, "class", "btn btn-primary");
            builder.AddAttribute(28, "value", A["Save"]);
            builder.CloseElement();

            builder.CloseElement();
        }

        private void RenderTextField(RenderTreeBuilder builder, string label, string value, Action<string> setValue,
            Expression<Func<string>> valueExpression, string? hint = null)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-group mb-3");

            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "class", "form-label");
            builder.AddContent(4, label);
            builder.CloseElement();

            builder.OpenComponent<InputText>(5);
            builder.AddComponentParameter(6, "autocomplete", "off");
            builder.AddComponentParameter(7, "class", "form-control");
            builder.AddComponentParameter(8, "Value", value);
            builder.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            builder.AddComponentParameter(10, "ValueExpression", valueExpression);
            builder.CloseComponent();

            // The small hint element is written only when a hint string is given.
            if (hint != null)
            {
                builder.OpenElement(11, "small");
                builder.AddAttribute(12, "class", "form-text text-muted");
                builder.AddContent(13, hint);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// The checkbox and its caption sit inside one label element, so clicking the caption
        /// toggles the box; bindings work the same way as in RenderTextField.
        /// </summary>
        private void RenderCheckbox(RenderTreeBuilder builder, string label, bool value, Action<bool> setValue,
            Expression<Func<bool>> valueExpression)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mb-3");

            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "class", "form-check form-check-inline");

            builder.OpenComponent<InputCheckbox>(4);
            builder.AddComponentParameter(5, "class", "form-check-input");
            builder.AddComponentParameter(6, "Value", value);
            builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<bool>(this, setValue));
            builder.AddComponentParameter(8, "ValueExpression", valueExpression);
            builder.CloseComponent();

            builder.AddMarkupContent(9, " ");
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "form-check-label");
            builder.AddContent(12, label);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Nested card markup around a list with one code element per recovery code; with no codes
        /// the list is simply empty.
        /// </summary>
        private void RenderRecoveryCodesBody(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "card-body");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "row mt-3");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "col-12");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "card");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "card-body");
            builder.OpenElement(10, "ul");

            foreach (string code in RecoveryCodes)
            {
                builder.OpenElement(11, "li");
                builder.OpenElement(12, "code");
                builder.AddAttribute(13, "class", "recovery-code");
                builder.AddContent(14, code);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Footer with a single button that closes the recovery-code modal.
        /// </summary>
        private void RenderRecoveryCodesFooter(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "btn-list float-end");
            builder.OpenElement(2, "button");
            builder.AddAttribute(3, "type", "button");
            builder.AddAttribute(4, "class", "btn btn-secondary");
            builder.AddAttribute(5, "data-dismiss", "modal");
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ModalRecoveryCodes.Close()));
            builder.AddContent(7, A["Close"]);
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Header with the page title, a toggle that collapses the action area on small screens,
        /// and the Add new button.
        /// </summary>
        private void RenderPageHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "page-header");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "page-header-content d-lg-flex");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "d-flex");
            builder.OpenElement(6, "h4");
            builder.AddAttribute(7, "class", "page-title mb-0");
            builder.AddContent(8, L["Title"]);
            builder.CloseElement();
            builder.AddMarkupContent(9, "<a href=\"#page_header\" class=\"btn btn-light align-self-center collapsed d-lg-none border-transparent rounded-pill p-0 ms-auto\" data-bs-toggle=\"collapse\"><i class=\"ph ph-caret-down collapsible-indicator ph-sm m-1\"></i></a>");
            builder.CloseElement();

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "collapse d-lg-block my-lg-auto ms-lg-auto");
            builder.AddAttribute(12, "id", "page_header");
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "d-sm-flex align-items-center mb-3 mb-lg-0 ms-lg-3");
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "d-inline-flex align-items-center");

            builder.OpenElement(17, "a");
            builder.AddAttribute(18, "href", "javascript:;");
            builder.AddAttribute(19, "class", "btn btn-primary btn-icon h-32px rounded-pill me-2");
            // Passing null makes OpenPopup open a blank user in create mode.
            builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenPopup(null)));
            builder.AddMarkupContent(21, "<i class=\"ph ph-user-circle-plus me-2\"></i> ");
            builder.OpenElement(22, "span");
            builder.AddContent(23, A["AddNew"]);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Shows one of three states: loading while UserList is null, a no-records message when it
        /// is empty, and otherwise the table. Each branch uses its own sequence numbers so the diff
        /// does not mix them up.
        /// </summary>
        private void RenderUserTable(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "content pt-0");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "row");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "col-xl-12");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "card");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "table-responsive");

            if (UserList == null)
            {
                builder.OpenElement(10, "p");
                builder.AddAttribute(11, "class", "empty");
                builder.OpenElement(12, "em");
                builder.AddContent(13, A["Loading"]);
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (UserList.Count == 0)
            {
                builder.OpenElement(14, "p");
                builder.AddAttribute(15, "class", "empty");
                builder.AddContent(16, A["NoRecordsFound"]);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(17, "table");
                builder.AddAttribute(18, "class", "table text-nowrap");

                builder.OpenElement(19, "thead");
                builder.OpenElement(20, "tr");
                builder.OpenElement(21, "th");
                builder.AddContent(22, A["NameSurname"]);
                builder.CloseElement();
                builder.OpenElement(23, "th");
                builder.AddContent(24, A["Email"]);
                builder.CloseElement();
                builder.OpenElement(25, "th");
                builder.AddContent(26, A["UserType"]);
                builder.CloseElement();
                builder.AddMarkupContent(27, "<th class=\"text-center\" style=\"width: 20px;\"></th>");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(28, "tbody");
                foreach (var item in UserList)
                {
                    builder.OpenElement(29, "tr");

                    builder.OpenElement(30, "td");
                    builder.AddContent(31, item.NameSurname);
                    builder.CloseElement();

                    builder.OpenElement(32, "td");
                    builder.AddContent(33, item.Email);
                    builder.CloseElement();

                    builder.OpenElement(34, "td");
                    // The type column shows only tenant admin or plain user, taken from
                    // IsTenantAdmin.
                    builder.AddContent(35, item.IsTenantAdmin ? A["TenantAdmin"] : A["User"]);
                    builder.CloseElement();

                    builder.OpenElement(36, "td");
                    builder.OpenElement(37, "div");
                    builder.AddAttribute(38, "class", "btn-list float-end");

                    builder.OpenElement(39, "button");
                    // The lambda captures this iteration's item, so each row's Edit button opens
                    // its own user.
                    builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenPopup(item.Id)));
                    builder.AddAttribute(41, "class", "btn btn-sm btn-outline-info");
                    builder.AddContent(42, A["Edit"]);
                    builder.CloseElement();

                    // The 2fa link is rendered only for users with two-factor enabled, and it
                    // generates new recovery codes for that user's id.
                    if (item.TwoFactorEnabled)
                    {
                        builder.OpenElement(43, "a");
                        builder.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenRecoveryCodesPopup(item.Id.Value)));
                        builder.AddAttribute(45, "title", L["TFARecoveryCodesTitle"]);
                        builder.AddAttribute(46, "class", "btn text-muted me-1");
                        builder.AddMarkupContent(47, "<i class=\"ph ph-lock-key-open\"></i> 2fa ");
                        builder.CloseElement();
                    }

                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
