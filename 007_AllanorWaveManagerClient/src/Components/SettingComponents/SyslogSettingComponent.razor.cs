/*
 * Loads the syslog settings from SyslogSettingService into its own DTO, shows them in a card with
 * Save and Reset buttons, and binds the form fields to that DTO. Save first checks the port and
 * retention range on the client, then sends the DTO; Reset asks for confirmation in a modal, then
 * calls the reset API. A SignalR signal for syslog setting updates triggers the same reload that
 * runs at startup, which replaces the DTO and drops unsaved edits. _isSettingUpdated only changes
 * how the Save button looks: a blur on any field sets it and a reload clears it. Validation
 * messages live in _currentSyslogSettingErrors and are drawn at the top of the form.
 */
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Blazored.Modal;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using System.Linq.Expressions;
using System.Web;

namespace Allanor.WaveManager.Client.Components.SettingComponents
{
    public class SyslogSettingComponent : WMComponentBase, IListener<SyslogSettingUpdatedWebAssemblySignal>
    {
        [Parameter]
        public EventCallback<SyslogSettingDTO> SaveSyslogSettingChanges { get; set; }

        [Inject]
        IStringLocalizer<SyslogSettingComponent> _localize { get; set; } = default!;

        [Inject]
        IModalService _modalService { get; set; } = default!;

        [Inject]
        IToastService _toastService { get; set; } = default!;

        [Inject]
        SyslogSettingService _syslogSettingService { get; set; } = default!;

        #region Fields
        /// <summary>
        /// Null until the first load finishes, and the render shows a spinner until then; each
        /// reload replaces it with a new instance.
        /// </summary>
        private SyslogSettingDTO? _currentSyslogSetting;
        /// <summary>
        /// Filled by IsCurrentSyslogModelValid and read by BuildSyslogForm; it is cleared only when
        /// validation runs again.
        /// </summary>
        private List<string> _currentSyslogSettingErrors = new List<string>();
        /// <summary>
        /// Turns the Save button into the warning style; nothing here resets it after a successful
        /// save.
        /// </summary>
        private bool _isSettingUpdated = false;
        #endregion

        #region Life Cycle Methods
        /// <summary>
        /// Rendering starts before this await finishes, which is why BuildRenderTree checks for a
        /// null setting.
        /// </summary>
        protected async override Task OnInitializedAsync()
        {
            await RefreshSyslogSettings();
        }
        /// <summary>
        /// Shared by startup and the SignalR handler.
        /// </summary>
        private async Task RefreshSyslogSettings()
        {
            // Refreshing the cache first means GetCurrentItemAsync returns the server's latest
            // state rather than an earlier cached one.
            await _syslogSettingService.RefreshCacheAsync();
            var currentSyslogSetting = await _syslogSettingService.GetCurrentItemAsync();
            // The form binds to the new instance built here, not to the object the service
            // returned.
            _currentSyslogSetting = new SyslogSettingDTO(currentSyslogSetting);
            _isSettingUpdated = false;
            // Needed because Handle calls this outside any UI event, and no automatic re-render
            // follows such a call.
            StateHasChanged();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Checks all the rules, not just the first failing one, so both messages can show
        /// together; for example port 0 and 20 days give two entries.
        /// </summary>
        private bool IsCurrentSyslogModelValid()
        {
            _currentSyslogSettingErrors.Clear();
            // Valid ports are 1 to 65535, the range of a nonzero 16-bit TCP or UDP port.
            if (_currentSyslogSetting!.SyslogServerPort < 1 || _currentSyslogSetting!.SyslogServerPort > 65535)
            {
                _currentSyslogSettingErrors.Add(_localize["The syslog port (Advanced) must be between 1 and 65535"]);
            }
            // Retention must be 1 to 14 days inclusive; 14 passes and 15 fails.
            if (_currentSyslogSetting!.SyslogStorageDepth_D < 1 || _currentSyslogSetting!.SyslogStorageDepth_D > 14)
            {
                _currentSyslogSettingErrors.Add(_localize["The log retention time (Advanced) must be between 1 and 14 days"]);
            }
            // On success no re-render is asked for here, but the button's EventCallback re-renders
            // after the handler, which clears any old messages.
            if(_currentSyslogSettingErrors.Any())
            {
                StateHasChanged();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Nothing is sent when validation fails; the messages set by the check are shown instead.
        /// </summary>
        private async Task OnSaveChangesClicked()
        {
            if (IsCurrentSyslogModelValid())
            {
                var result = await _syslogSettingService.UpdateItemAPI(_currentSyslogSetting!);
                // A null result is treated as no server response, and gets a message of its own.
                if (result != null)
                {
                    // A successful update shows no toast and leaves _isSettingUpdated as it was.
                    if (!result.IsUpdated)
                    {
                        _toastService.ShowError(result.ErrorMessage, _localize["An error was occured"]);
                    }
                }
                else
                {
                    _toastService.ShowError(_localize["No response from server"], _localize["An error was occured"]);
                }
            }
        }

        /// <summary>
        /// Confirm first, then reset; the local DTO is not reloaded here, since only
        /// RefreshSyslogSettings replaces it.
        /// </summary>
        private async Task OnResetClicked()
        {
            ModalParameters parameters = new ModalParameters();
            parameters.Add("Text", _localize["Do you really want to reset the syslog settings ?"].Value);
            var messageForm = _modalService.Show<ConfirmationComponent>(_localize["Reset syslog settings"], parameters);
            var result = await messageForm.Result;
            // Closing the modal without a choice counts as cancelled and does nothing.
            if (!result.Cancelled)
            {
                // The modal's data is compared by its string form with the name of the OKResult
                // enum member, so any other answer leaves the settings alone.
                if (result.Data.ToString() == nameof(ConfirmationComponent.ModalResult.OKResult))
                {
                    var confirmationResult = await _syslogSettingService.ResetItemAPI();
                    if (confirmationResult != null)
                    {
                        // IsReset false means the server answered but did not reset; null means no
                        // answer at all.
                        if (confirmationResult.IsReset)
                        {
                            _toastService.ShowSuccess(_localize["The syslog settings have been reset successfully."], "");
                        }
                        else
                        {
                            _toastService.ShowError(_localize["An error has occured"], _localize["Reset syslog settings"]);
                        }
                    }
                    else
                    {
                        _toastService.ShowError(_localize["No response from server"], _localize["An error has occured"]);
                    }
                }
            }
        }

        /// <summary>
        /// Passed as the onblur handler of every field, so leaving any input marks the form
        /// changed, even when its value is the same.
        /// </summary>
        private void OnSettingChanged()
        {
            _isSettingUpdated = true;
            StateHasChanged();
        }

        #endregion Methods

        #region SignalR

        /// <summary>
        /// Called by the SignalR listener; async void because the IListener signature returns void.
        /// The reload throws away any unsaved local edits.
        /// </summary>
        public async void Handle(SyslogSettingUpdatedWebAssemblySignal obj)
        {
            await RefreshSyslogSettings();
        }
        #endregion

        #region Rendering

        /// <summary>
        /// Draws the card; a spinner stands in for the form until the first load sets
        /// _currentSyslogSetting.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "card mr-md-2");
            if (_currentSyslogSetting == null)
            {
                builder.OpenComponent<SpinnerComponent>(2);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "card-header d-flex flex-row align-items-center");
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", " card-tools ml-auto");

                builder.OpenElement(7, "button");
                // Warning style shows edits since the last load; the outline style otherwise.
                builder.AddAttribute(8, "class", _isSettingUpdated ? "btn btn-warning" : "btn btn-outline-secondary");
                builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveChangesClicked));
                builder.AddContent(10, _localize["Save"].Value);
                builder.CloseElement();

                builder.AddMarkupContent(11, "&nbsp;");

                builder.OpenElement(12, "button");
                builder.AddAttribute(13, "class", "btn btn-outline-secondary");
                builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClicked));
                builder.AddContent(15, _localize["Reset"].Value);
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "card-body overflow-auto");
                builder.AddAttribute(18, "style", "max-height: 70vh;");
                builder.OpenComponent<EditForm>(19);
                builder.AddComponentParameter(20, "Model", _currentSyslogSetting);
                // The EditContext argument is ignored; BuildSyslogForm writes the body with its
                // own builder, so its sequence numbers start at 0.
                builder.AddComponentParameter(21, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder => BuildSyslogForm(formBuilder)));
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Draws the error list, then the enable checkbox, then port, retention and severity; the
        /// last three are disabled while the server is off.
        /// </summary>
        private void BuildSyslogForm(RenderTreeBuilder builder)
        {
            if (_currentSyslogSettingErrors.Any())
            {
                builder.OpenElement(0, "div");
                builder.OpenElement(1, "ul");
                // Every item reuses sequence 2 to 4, the usual pattern for a loop with no keys;
                // Blazor matches the items by position.
                foreach (string error in _currentSyslogSettingErrors)
                {
                    builder.OpenElement(2, "li");
                    builder.AddAttribute(3, "style", "color:red");
                    builder.AddContent(4, error);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(5, "div");
            builder.OpenElement(6, "h3");
            builder.AddAttribute(7, "class", "m-0");
            builder.AddContent(8, _localize["System Log"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", " m-md-3 m-sm-1");

            // Server enabled
            builder.OpenElement(11, "p");
            builder.AddAttribute(12, "class", "m-0 mb-2");
            builder.OpenElement(13, "label");
            builder.AddAttribute(14, "class", "form-check-label light-font");
            builder.OpenComponent<InputCheckbox>(15);
            builder.AddComponentParameter(16, "class", "custom-checkbox");
            builder.AddComponentParameter(17, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, OnSettingChanged));
            builder.AddComponentParameter(18, "Value", _currentSyslogSetting!.IsSyslogServerEnabled);
            // The callback is created with this component as receiver, so toggling re-renders it
            // at once and the disabled state of the fields below updates.
            builder.AddComponentParameter(19, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => { _currentSyslogSetting!.IsSyslogServerEnabled = value; }));
            builder.AddComponentParameter(20, "ValueExpression", (Expression<Func<bool>>)(() => _currentSyslogSetting!.IsSyslogServerEnabled));
            builder.CloseComponent();
            builder.AddContent(21, " ");
            builder.AddContent(22, _localize["System log server"].Value);
            builder.CloseElement();
            builder.CloseElement();

            // Server port
            builder.OpenElement(23, "p");
            builder.AddAttribute(24, "class", "m-0 mb-2");
            builder.OpenElement(25, "label");
            builder.AddAttribute(26, "class", "form-check-label light-font mr-2");
            builder.AddAttribute(27, "for", "logport");
            builder.AddContent(28, _localize["Server log Port"].Value);
            builder.CloseElement();
            builder.AddContent(29, " ");
            builder.OpenComponent<InputNumber<int>>(30);
            builder.AddComponentParameter(31, "id", "logport");
            builder.AddComponentParameter(32, "class", "input-nostep");
            builder.AddComponentParameter(33, "style", "width:80px");
            builder.AddComponentParameter(34, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, OnSettingChanged));
            // Blazor leaves out a false boolean attribute, so once the server is enabled the input
            // has no disabled attribute at all.
            builder.AddMultipleAttributes(35, new Dictionary<string, object> { { "disabled", !_currentSyslogSetting!.IsSyslogServerEnabled } });
            builder.AddComponentParameter(36, "Value", _currentSyslogSetting!.SyslogServerPort);
            builder.AddComponentParameter(37, "ValueChanged", EventCallback.Factory.Create<int>(this, value => { _currentSyslogSetting!.SyslogServerPort = value; }));
            builder.AddComponentParameter(38, "ValueExpression", (Expression<Func<int>>)(() => _currentSyslogSetting!.SyslogServerPort));
            builder.CloseComponent();
            builder.CloseElement();

            // Retention time
            builder.OpenElement(39, "p");
            builder.AddAttribute(40, "class", "m-0 mb-2");
            builder.OpenElement(41, "label");
            builder.AddAttribute(42, "class", "form-check-label light-font");
            builder.AddContent(43, _localize["Keep logs for"].Value);
            builder.CloseElement();
            builder.AddContent(44, " ");
            builder.OpenComponent<InputNumber<int>>(45);
            builder.AddComponentParameter(46, "class", "small-input ml-2 mr-1");
            builder.AddComponentParameter(47, "style", "width:50px");
            builder.AddComponentParameter(48, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, OnSettingChanged));
            builder.AddMultipleAttributes(49, new Dictionary<string, object> { { "disabled", !_currentSyslogSetting!.IsSyslogServerEnabled } });
            builder.AddComponentParameter(50, "Value", _currentSyslogSetting!.SyslogStorageDepth_D);
            builder.AddComponentParameter(51, "ValueChanged", EventCallback.Factory.Create<int>(this, value => { _currentSyslogSetting!.SyslogStorageDepth_D = value; }));
            builder.AddComponentParameter(52, "ValueExpression", (Expression<Func<int>>)(() => _currentSyslogSetting!.SyslogStorageDepth_D));
            builder.CloseComponent();
            builder.AddContent(53, " ");
            builder.OpenElement(54, "label");
            builder.AddAttribute(55, "class", "form-check-label light-font");
            builder.AddContent(56, _localize["day(s)"].Value);
            builder.CloseElement();
            builder.CloseElement();

            // Severity
            builder.OpenElement(57, "p");
            builder.AddAttribute(58, "class", "m-0 pb-1");
            builder.OpenElement(59, "label");
            builder.AddAttribute(60, "class", "form-check-label light-font");
            builder.AddContent(61, _localize["Entry log level"].Value);
            builder.CloseElement();
            builder.AddContent(62, " ");
            // Binds the severity enum property of the DTO; InputSelect parses the chosen option's
            // value text back into ESyslogSeverity.
            builder.OpenComponent<InputSelect<ESyslogSeverity>>(63);
            builder.AddComponentParameter(64, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, OnSettingChanged));
            builder.AddComponentParameter(65, "style", "height:30px;");
            builder.AddMultipleAttributes(66, new Dictionary<string, object> { { "disabled", !_currentSyslogSetting!.IsSyslogServerEnabled } });
            builder.AddComponentParameter(67, "Value", _currentSyslogSetting!.SyslogSeverity);
            builder.AddComponentParameter(68, "ValueChanged", EventCallback.Factory.Create<ESyslogSeverity>(this, value => { _currentSyslogSetting!.SyslogSeverity = value; }));
            builder.AddComponentParameter(69, "ValueExpression", (Expression<Func<ESyslogSeverity>>)(() => _currentSyslogSetting!.SyslogSeverity));
            builder.AddComponentParameter(70, "ChildContent", (RenderFragment)(optionsBuilder =>
            {
                // Options follow the enum's declared order, one for each member.
                foreach (ESyslogSeverity severity in Enum.GetValues(typeof(ESyslogSeverity)))
                {
                    optionsBuilder.OpenElement(71, "option");
                    // The option value is the member's name from ToString, which is what
                    // InputSelect parses back into the enum.
                    optionsBuilder.AddAttribute(72, "value", severity);
                    // The text shown is the member's description, passed through the localizer; a
                    // description with no translation is displayed as it is.
                    optionsBuilder.AddContent(73, _localize[((Enum)severity).GetDescription()].Value);
                    optionsBuilder.CloseElement();
                }
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }

        #endregion
    }
}
