/*
 * Shows and edits the notification settings in a card. On first render it fetches the current
 * settings, wraps them in a fresh DTO and binds that DTO to an EditContext, showing a spinner
 * until then. Any input marks the settings as changed, which turns the Save button into the
 * warning style. Save validates and sends the DTO; Reset asks for confirmation before calling the
 * reset endpoint. A settings-updated signal reloads the DTO, which discards unsaved edits and
 * clears the changed flag.
 */
namespace Allanor.WaveManager.Client.Components.SettingComponents {
    using System;
    using System.Threading.Tasks;
    using Blazored.Modal.Services;
    using Blazored.Modal;
    using Blazored.Toast.Services;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using Allanor.WaveManager.Client.Components.SharedComponents;
    using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
    using Allanor.WaveManager.Shared.DTO.Settings;
    using Microsoft.JSInterop;
    using Microsoft.Extensions.Localization;
    using System.Linq.Expressions;
    using Microsoft.AspNetCore.Components.Forms;
    using Allanor.WaveManager.Shared.DTO.Confirmations;
    using Allanor.WaveManager.Shared.DTO.Tools;
    using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
    using Allanor.WaveManager.Shared.SignalR;

    /// <summary>
    /// Rendered by hand through BuildRenderTree, and also a listener for settings-updated signals
    /// so other updates reach an open page.
    /// </summary>
    public class NotificationSettingComponent : WMComponentBase, IListener<NotificationSettingUpdatedWebAssemblySignal> {
        [Parameter]
        public EventCallback<NotificationSettingDTO> SaveNotificationSettingChanges { get; set; }
        
        /// <summary>
        /// Rebuilt on every refresh so validation state always belongs to the current
        /// _currentNotificationSetting instance.
        /// </summary>
        private EditContext? _editContext;
        /// <summary>
        /// Chooses the Save button style. Only OnSettingChanged sets it and only a refresh clears
        /// it.
        /// </summary>
        private bool _isSettingUpdated = false;
        /// <summary>
        /// Null until the first fetch completes; BuildRenderTree shows the spinner while it is
        /// null, and BuildFormContent assumes it is set.
        /// </summary>
        private NotificationSettingDTO? _currentNotificationSetting;
        private bool _isConnectionTestInProgress = false;
        private bool _isPasswordVisible;
        
        [Inject] private IStringLocalizer<NotificationSettingComponent> _localize { get; set; } = null!;
        [Inject] private IModalService _modalService { get; set; } = null!;
        [Inject] private IToastService _toastService { get; set; } = null!;
        [Inject] private NotificationSettingService _notificationSettingService { get; set; } = null!;
        [Inject] private IJSRuntime JSRuntime { get; set; } = null!;
        
        protected override async Task OnInitializedAsync() {
            await RefreshNotificationSettings();
        }

        /// <summary>
        /// Shared by initialisation and the signal handler, so both paths end in the same state: a
        /// new model, a matching EditContext and the changed flag cleared.
        /// </summary>
        private async Task RefreshNotificationSettings() {
            var currentNotificationSetting = await _notificationSettingService.GetCurrentItemAsync();
            // The form binds to this new instance rather than to the value the service returned.
            _currentNotificationSetting = new NotificationSettingDTO(currentNotificationSetting);
            // The EditContext must be created after the model, because the form, validation and
            // field expressions all refer to the same object.
            _editContext = new EditContext(_currentNotificationSetting);
            _isSettingUpdated = false;
            StateHasChanged();
        }
        
        /// <summary>
        /// The progress flag is raised and a render is requested before the request is awaited,
        /// then cleared and rendered again before the result is reported in a toast.
        /// </summary>
        private async void OnCheckSmtpConnectionClicked()
        {
            _isConnectionTestInProgress = true;
            StateHasChanged();

            SmtpConnectionStatusResponseDTO smtpConnectionResponse = await _notificationSettingService.GetSmtpConnectionStatus();
            
            _isConnectionTestInProgress = false;
            StateHasChanged();

            // A connection is considered successful if we receive a 250 or a 220 code from server.
            if (smtpConnectionResponse.StatusCode == 220 || smtpConnectionResponse.StatusCode == 250)
            {
                // A null message falls back to an empty string so the success toast still shows.
                _toastService.ShowSuccess(smtpConnectionResponse.Message ?? "", null);
            }
            else
            {
                // Any other status code counts as failure. The server message is appended to a
                // fixed prefix.
                _toastService.ShowError("Error : " + smtpConnectionResponse.Message, null);
            }
        }

        /// <summary>
        /// Only flips the flag; the component re-renders after the handler runs.
        /// </summary>
        private void OnChangePasswordVisibilityClicked()
        {
            _isPasswordVisible = !_isPasswordVisible;
        }
        
        /// <summary>
        /// Nothing is sent unless validation passes. A successful update shows no toast and leaves
        /// the changed flag set until the next refresh.
        /// </summary>
        private async Task OnSaveChangesClicked() {
            // Validate runs the validation handlers attached to the EditContext, including those
            // of the DataAnnotationsValidator placed in the form.
            if (_editContext!.Validate()) {
                UpdateOperationResponseDTO? updateOperationResponse = await _notificationSettingService.UpdateItemAPI(_currentNotificationSetting!);
                // A null response is treated as no reply; a response with IsUpdated false shows
                // the server's error message.
                if (updateOperationResponse != null) {
                    if (!updateOperationResponse.IsUpdated) {
                        _toastService.ShowError(_localize["An error has occured, error : " + updateOperationResponse.ErrorMessage]);
                    }
                } else {
                    _toastService.ShowError(_localize["No response from server"]);
                }
            }
        }

        /// <summary>
        /// The reset only runs when the dialog was not cancelled and its Data converts to the
        /// string "OKResult". A closed dialog or any other data does nothing.
        /// </summary>
        private async Task OnResetClicked() {
            ModalParameters modalParameters = new ModalParameters();
            // The ConfirmationComponent receives its prompt through the "Text" parameter.
            modalParameters.Add("Text", _localize["Do you really want to reset the notification settings ?"].Value);
            
            ModalResult? modalResult = await _modalService.Show<ConfirmationComponent>(_localize["Reset notification settings"], modalParameters).Result;
            
            if (modalResult != null && !modalResult.Cancelled) {
                if (modalResult.Data != null && modalResult.Data.ToString() == "OKResult") {

                    // API Reset call
                    ResetOperationResponseDTO? resetOperationResponse = await _notificationSettingService.ResetItemAPI();
                    
                    // The result is handled like a save: null means no reply, IsReset picks the
                    // success or error toast. The form model is not reloaded here.
                    if (resetOperationResponse != null) {
                        if (resetOperationResponse.IsReset) {
                            _toastService.ShowSuccess(_localize["The notification settings have been reset successfully."]);
                        }
                        else {
                            _toastService.ShowError(_localize["An error has occured, error : " + resetOperationResponse.ErrorMessage]);
                        }
                    }
                    else {
                        _toastService.ShowError(_localize["No response from server"]);
                    }
                }
            }
        }

        /// <summary>
        /// Wired to each input's oninput, so the Save style changes on the first keystroke or
        /// click, before ValueChanged writes the value.
        /// </summary>
        private void OnSettingChanged() {
            _isSettingUpdated = true;
            StateHasChanged();
        }

        /// <summary>
        /// Called for each NotificationSettingUpdatedWebAssemblySignal. It reloads from the server,
        /// so unsaved edits are replaced.
        /// </summary>
        public async void Handle(NotificationSettingUpdatedWebAssemblySignal obj)
        {
            await RefreshNotificationSettings();
            StateHasChanged();
        }

        /// <summary>
        /// Sequence numbers are fixed constants per call site so the diff can match frames between
        /// renders. Both Save branches use their own numbers.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "card me-md-2");
            // Before OnInitializedAsync has fetched the settings, only the spinner is rendered
            // inside the card.
            if (_currentNotificationSetting == null) {
                builder.OpenComponent<SpinnerComponent>(2);
                builder.CloseComponent();
            } else {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "card-header d-flex flex-row align-items-center");
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", " card-tools ms-auto");
                // Both branches wire the same save handler. Only the CSS class differs:
                // btn-warning after an edit, outline before.
                if (_isSettingUpdated) {
                    builder.OpenElement(7, "button");
                    builder.AddAttribute(8, "class", "btn btn-warning");
                    builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveChangesClicked));
                    builder.AddContent(10, _localize["Save"].Value);
                    builder.CloseElement();
                } else {
                    builder.OpenElement(11, "button");
                    builder.AddAttribute(12, "class", "btn btn-outline-secondary");
                    builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveChangesClicked));
                    builder.AddContent(14, _localize["Save"].Value);
                    builder.CloseElement();
                }
                builder.AddMarkupContent(15, " &nbsp;\n ");
                builder.OpenElement(16, "button");
                builder.AddAttribute(17, "class", "btn btn-outline-secondary");
                builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClicked));
                builder.AddContent(19, _localize["Reset"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(20, "\n ");
                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", "card-body overflow-auto");
                builder.OpenComponent<EditForm>(23);
                builder.AddComponentParameter(24, "EditContext", _editContext);
                // The EditContext argument passed to the fragment is ignored. BuildFormContent
                // reads the component's own model, which is the same object the EditContext wraps.
                RenderFragment<EditContext> formContent = context => formBuilder => BuildFormContent(formBuilder);
                builder.AddComponentParameter(25, "ChildContent", formContent);
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Runs inside the EditForm's child content, so its sequence numbers start at 26 and belong
        /// to that fragment's own builder.
        /// </summary>
        private void BuildFormContent(RenderTreeBuilder builder) {
            // Captured in a local so every ValueChanged lambda and ValueExpression refers to the
            // same model instance that was rendered.
            NotificationSettingDTO setting = _currentNotificationSetting!;

            // Registers data-annotation validation on the cascaded EditContext. Validate in
            // OnSaveChangesClicked depends on it, and ValidationMessage shows its results.
            builder.OpenComponent<DataAnnotationsValidator>(26);
            builder.CloseComponent();
            builder.AddMarkupContent(27, "\n ");
            builder.OpenElement(28, "fieldset");
            builder.AddAttribute(29, "class", "form-group border p-3");
            builder.OpenElement(30, "legend");
            builder.AddAttribute(31, "class", "w-auto h3");
            builder.AddContent(32, _localize["General"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(33, "\n ");

            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "form-group");
            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "form-check");
            builder.OpenComponent<InputCheckbox>(38);
            builder.AddComponentParameter(39, "class", "form-check-input");
            builder.AddComponentParameter(40, "id", "inputIsDesktopNotificationEnabled");
            // The oninput attribute is passed through to the rendered input and only sets the
            // changed flag. The value itself flows back through ValueChanged.
            builder.AddComponentParameter(41, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSettingChanged));
            builder.AddComponentParameter(42, "Value", setting.IsDesktopNotificationEnabled);
            // Two-way binding by hand: Value pushes the model value in, and ValueChanged writes
            // the user's choice back onto the DTO.
            builder.AddComponentParameter(43, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => { setting.IsDesktopNotificationEnabled = value; }));
            // InputCheckbox needs ValueExpression to identify the field in the EditContext.
            // Without it the input component throws when it initialises.
            Expression<Func<bool>> desktopNotificationExpression = () => setting.IsDesktopNotificationEnabled;
            builder.AddComponentParameter(44, "ValueExpression", desktopNotificationExpression);
            builder.CloseComponent();
            builder.AddMarkupContent(45, "\n ");
            builder.OpenElement(46, "label");
            builder.AddAttribute(47, "for", "inputIsDesktopNotificationEnabled");
            builder.AddContent(48, _localize["Enable browser notifications"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(49, "\n ");

            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "form-group");
            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "form-check");
            builder.OpenComponent<InputCheckbox>(54);
            builder.AddComponentParameter(55, "class", "form-check-input");
            builder.AddComponentParameter(56, "id", "inputIsEmailNotificationEnabled");
            builder.AddComponentParameter(57, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSettingChanged));
            builder.AddComponentParameter(58, "Value", setting.IsEmailNotificationEnabled);
            builder.AddComponentParameter(59, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => { setting.IsEmailNotificationEnabled = value; }));
            Expression<Func<bool>> emailNotificationExpression = () => setting.IsEmailNotificationEnabled;
            builder.AddComponentParameter(60, "ValueExpression", emailNotificationExpression);
            builder.CloseComponent();
            builder.AddMarkupContent(61, "\n ");
            builder.OpenElement(62, "label");
            builder.AddAttribute(63, "for", "inputIsEmailNotificationEnabled");
            builder.AddContent(64, _localize["Enable email notifications"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(65, "\n ");

            builder.OpenElement(66, "div");
            builder.AddAttribute(67, "class", "form-row");
            builder.OpenElement(68, "div");
            builder.AddAttribute(69, "class", "form-group col-md-12");
            builder.OpenElement(70, "label");
            builder.AddAttribute(71, "for", "inputSmtpEmailTo");
            builder.AddContent(72, _localize["To"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(73, "\n ");
            builder.OpenComponent<InputText>(74);
            builder.AddComponentParameter(75, "class", "form-control");
            builder.AddComponentParameter(76, "id", "inputSmtpEmailTo");
            builder.AddComponentParameter(77, "placeholder", "username@receiver.com");
            // The recipient field is disabled while email notifications are unchecked. Its value
            // is kept and still saved.
            builder.AddComponentParameter(78, "disabled", !setting.IsEmailNotificationEnabled);
            builder.AddComponentParameter(79, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSettingChanged));
            builder.AddComponentParameter(80, "Value", setting.SmtpEmailTo);
            builder.AddComponentParameter(81, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { setting.SmtpEmailTo = value; }));
            Expression<Func<string>> smtpEmailToExpression = () => setting.SmtpEmailTo;
            builder.AddComponentParameter(82, "ValueExpression", smtpEmailToExpression);
            builder.CloseComponent();
            builder.AddMarkupContent(83, "\n ");
            // Uses the same expression as the InputText, so messages for SmtpEmailTo appear under
            // this field.
            builder.OpenComponent<ValidationMessage<string>>(84);
            builder.AddComponentParameter(85, "For", smtpEmailToExpression);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
