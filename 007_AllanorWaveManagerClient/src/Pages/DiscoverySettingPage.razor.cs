/*
 * Shows an editor page for the discovery settings, bound to one DiscoverySettingDTO held in
 * _currentDiscoverySetting. On initialization and on each
 * DiscoverySettingUpdatedWebAssemblySignal, RefreshDiscoverySettings reloads the DTO from
 * DiscoverySettingService. BuildRenderTree shows a spinner until that DTO exists, then a
 * Save/Reset header and an EditForm whose fields the RenderNumberField, RenderTextField and
 * RenderSelectField helpers build. Each field writes straight into the DTO and calls
 * OnSettingChanged, which sets the _isSettingUpdated flag that colours the Save button. Save sends
 * the DTO back through the service, and Reset asks for confirmation before calling the reset API,
 * with results shown as toasts.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Blazored.Modal;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Pages
{
    /// <summary>
    /// The page answers at PAGE_URL, and only users who satisfy the "IsEditor" authorization policy
    /// can open it.
    /// </summary>
    [Route(PAGE_URL)]
    [Authorize(Policy = "IsEditor")]
    public class DiscoverySettingPage : WMComponentBase, IListener<DiscoverySettingUpdatedWebAssemblySignal>
    {
        #region Constants
        /// <summary>
        /// Url of the page
        /// </summary>
        public const string PAGE_URL = "/Settings/Discovery";
        #endregion

        #region Properties and Indexers
        /// <summary>
        /// Callback called when users save changes
        /// </summary>
        [Parameter] public EventCallback<DiscoverySettingDTO> SaveDiscoverySettingChanges { get; set; }

        /// <summary>
        /// String Localizer
        /// </summary>
        [Inject] private IStringLocalizer<DiscoverySettingPage> _localize { get; set; } = null!;

        /// <summary>
        /// Shows the confirmation dialog that OnResetClicked waits on.
        /// </summary>
        [Inject] private IModalService _modalService { get; set; }

        /// <summary>
        /// Shows the error and success messages produced by the save and reset calls.
        /// </summary>
        [Inject] private IToastService _toastService { get; set; }

        /// <summary>
        ///Service used to communicate with the API
        /// </summary>
        [Inject]
        private DiscoverySettingService _discoverySettingService { get; set; } = null!;

        /// <summary>
        /// JavaScript runtime
        /// </summary>
        [Inject]
        private IJSRuntime JSRuntime { get; set; } = null!;

        /// <summary>
        /// Flag used to know if the Snmp security level is enabled or disabled
        /// </summary>
        private bool _isSecurityEnabled
        {
            // True only when SNMP version 3 is selected; the SNMP user field is disabled
            // otherwise, and the two flags below depend on it.
            get { return _currentDiscoverySetting!.SnmpVersion == ESnmpVersion.Version3; }
        }

        /// <summary>
        /// Flag used to know if the Snmp authentication level is enabled or disabled
        /// </summary>
        private bool _isAuthenticationEnabled
        {
            // For example, Version3 with security level None gives false, so the authentication
            // algorithm and passphrase fields stay disabled while the user field is enabled.
            get { return _isSecurityEnabled && _currentDiscoverySetting!.SnmpSecurityLevel != ESnmpSecurityLevel.None; }
        }

        /// <summary>
        /// Flag used to know if the Snmp encryption is enabled or disabled
        /// </summary>
        private bool _isEncryptionEnabled
        {
            // Needs Version3 and the EncryptionAuthentication level; any other combination
            // disables the privacy algorithm and passphrase fields.
            get { return _isSecurityEnabled && _currentDiscoverySetting!.SnmpSecurityLevel == ESnmpSecurityLevel.EncryptionAuthentication; }
        }

        /// <summary>
        /// Represent if settings has been updated
        /// </summary>
        private bool _isSettingUpdated = false;
        /// <summary>
        ///current discovery setting
        /// </summary>
        private DiscoverySettingDTO? _currentDiscoverySetting = null!;
        #endregion

        #region Methods
        /// <summary>
        /// Called at the Initialization of the component
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // The first render runs before this await completes, so BuildRenderTree shows the
            // spinner until the setting has been loaded.
            await RefreshDiscoverySettings();
        }

        /// <summary>
        /// Refresh the current discovery setting
        /// </summary>
        /// <returns></returns>
        private async Task RefreshDiscoverySettings()
        {
            //Get the setting from the server
            // Call the API
            await _discoverySettingService.RefreshCacheAsync();
            //Update the current Discovery setting
            _currentDiscoverySetting = new DiscoverySettingDTO(await _discoverySettingService.GetCurrentItemAsync());
            _currentDiscoverySetting.SnmpSecurityLevel = ESnmpSecurityLevel.EncryptionAuthentication;
            // The form now matches the freshly loaded setting, so the Save button goes back to its
            // neutral style.
            _isSettingUpdated = false;
            // Also reached from Handle, which is not a Blazor event handler, so the page would not
            // re-render without this call.
            StateHasChanged();
        }
        /// <summary>
        /// Called when Save Changes is clicked
        /// </summary>
        /// <returns></returns>
        private async Task OnSaveChangesClicked()
        {
            // Sends the whole DTO currently bound to the form; a null response is reported as no
            // answer from the server.
            UpdateOperationResponseDTO? response = await _discoverySettingService.UpdateItemAPI(_currentDiscoverySetting!);
            if (response != null)
            {
                // A response with IsUpdated true shows no message.
                if (!response.IsUpdated)
                {
                    _toastService.ShowError(_localize["An error has occured, error : " + response.ErrorMessage]);
                }
            }
            else
            {
                _toastService.ShowError(_localize["No response from server"]);
            }
        }

        /// <summary>
        /// Called when Reset is clicked
        /// </summary>
        /// <returns></returns>
        private async Task OnResetClicked()
        {
            var parameters = new ModalParameters();
            parameters.Add("Text", _localize["Do you really want to reset the local discovery settings ?"].Value);

            // Waits until the user closes the ConfirmationComponent dialog; the Text parameter
            // supplies the question it displays.
            ModalResult result = await _modalService.Show<ConfirmationComponent>(_localize["Reset local discovery settings"], parameters).Result;
            // A null or cancelled result ends the method without calling the server.
            if (result != null && !result.Cancelled)
            {
                // The reset goes ahead only when the dialog returns data whose string form is
                // "OKResult".
                if (result.Data?.ToString() == "OKResult")
                {
                    ResetOperationResponseDTO? response = await _discoverySettingService.ResetItemAPI();
                    if (response != null)
                    {
                        if (response.IsReset)
                        {
                            _toastService.ShowSuccess(_localize["The local discovery settings have been reset successfully."]);
                        }
                        else
                        {
                            _toastService.ShowError(_localize["An error has occured, error : " + response.ErrorMessage]);
                        }
                    }
                    else
                    {
                        _toastService.ShowError(_localize["No response from server"]);
                    }
                }
            }
        }

        /// <summary>
        /// Called when a setting is changed from the view
        /// </summary>
        private void OnSettingChanged()
        {
            // Fired by the oninput attribute of every field on each keystroke or selection, before
            // ValueChanged writes the value; it marks the form as having unsaved edits.
            _isSettingUpdated = true;
            StateHasChanged();
        }

        #region Rendering
        /// <summary>
        /// Builds the view of the page
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "section");
            builder.AddAttribute(1, "class", "p-3 m-0");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "container-fluid");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "card");
            // Still null before the first load completes, because the field starts out null.
            if (_currentDiscoverySetting == null)
            {
                // The spinner and the header use different sequence numbers (6 and 7), so the diff
                // treats the two branches as distinct content.
                builder.OpenComponent<SpinnerComponent>(6);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "card-header d-flex flex-row align-items-center");
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", " card-tools ms-auto");
                // The Save button turns to the warning style while _isSettingUpdated is true.
                RenderToolButton(builder, 11, _isSettingUpdated ? "btn btn-warning" : "btn btn-outline-secondary", "fas fa-save me-1", "Save", OnSaveChangesClicked);
                builder.AddMarkupContent(12, "&nbsp;");
                RenderToolButton(builder, 13, "btn btn-outline-secondary", "fas fa-undo me-1", "Reset", OnResetClicked);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "card-body overflow-auto");
                // The EditForm takes the DTO as Model, so the validator and inputs inside it work
                // on that object.
                builder.OpenComponent<EditForm>(16);
                builder.AddAttribute(17, "Model", _currentDiscoverySetting);
                // The EditContext argument is ignored; the lambda returns RenderSettingsForm as
                // the form's render fragment, which has its own sequence numbers starting at 0.
                builder.AddAttribute(18, "ChildContent", (RenderFragment<EditContext>)(context => RenderSettingsForm));
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Builds the content of the settings form
        /// </summary>
        private void RenderSettingsForm(RenderTreeBuilder builder)
        {
            // Checks the DTO's data annotations, and ValidationSummary lists any messages they
            // produce.
            builder.OpenComponent<DataAnnotationsValidator>(0);
            builder.CloseComponent();
            builder.OpenComponent<ValidationSummary>(1);
            builder.CloseComponent();

            // Automatic discovery
            builder.OpenElement(2, "fieldset");
            builder.AddAttribute(3, "class", "form-group border p-3");
            builder.OpenElement(4, "legend");
            builder.AddAttribute(5, "class", "w-auto h3");
            builder.AddContent(6, _localize["Automatic discovery"].Value);
            builder.CloseElement();
            // The min and max strings become HTML attributes, so the browser limits this timeout
            // to 1 to 60 seconds.
            RenderNumberField(builder, 7, "inputUdapTimeout", "Timeout (seconds)", "1", "60",
                _currentDiscoverySetting!.UdapTimeout_S,
                value => _currentDiscoverySetting!.UdapTimeout_S = value,
                () => _currentDiscoverySetting!.UdapTimeout_S);
            builder.CloseElement();

            // Remote discovery
            builder.OpenElement(8, "fieldset");
            builder.AddAttribute(9, "class", "form-group border p-3");
            builder.OpenElement(10, "legend");
            builder.AddAttribute(11, "class", "w-auto h3");
            builder.AddContent(12, _localize["Remote discovery"].Value);
            builder.CloseElement();

            // The browser limits the port to the range 1 to 65535.
            RenderNumberField(builder, 13, "inputSnmpPort", "SNMP port", "1", "65535",
                _currentDiscoverySetting.SnmpPort,
                value => _currentDiscoverySetting!.SnmpPort = value,
                () => _currentDiscoverySetting!.SnmpPort);

            // No disabled flag, so this list is always enabled; the filter drops Version2 from the
            // options and leaves every other enum value.
            RenderSelectField(builder, 14, "inputSnmpVersion", "SNMP version", "form-select", null,
                _currentDiscoverySetting.SnmpVersion,
                value => _currentDiscoverySetting!.SnmpVersion = value,
                () => _currentDiscoverySetting!.SnmpVersion,
                version => version != ESnmpVersion.Version2);

            // Both community fields are always enabled, whatever the SNMP version.
            RenderTextField(builder, 15, "inputSnmpReadCommunity", "SNMP read community", null, null,
                _currentDiscoverySetting.SnmpReadCommunity,
                value => _currentDiscoverySetting!.SnmpReadCommunity = value,
                () => _currentDiscoverySetting!.SnmpReadCommunity);

            RenderTextField(builder, 16, "inputSnmpWriteCommunity", "SNMP write community", null, null,
                _currentDiscoverySetting.SnmpWriteCommunity,
                value => _currentDiscoverySetting!.SnmpWriteCommunity = value,
                () => _currentDiscoverySetting!.SnmpWriteCommunity);

            // Editable only when SNMP version 3 is selected.
            RenderTextField(builder, 17, "inputSnmpSecurityName ", "SNMP user", null, !_isSecurityEnabled,
                _currentDiscoverySetting.SnmpSecurityName,
                value => _currentDiscoverySetting!.SnmpSecurityName = value,
                () => _currentDiscoverySetting!.SnmpSecurityName);

            // Every algorithm value is offered; the list is disabled unless authentication is
            // enabled.
            RenderSelectField(builder, 18, "inputSnmpAuthenticationAlgorithm", "SNMP authentication algorithm", "form-control", !_isAuthenticationEnabled,
                _currentDiscoverySetting.SnmpAuthenticationAlgorithm,
                value => _currentDiscoverySetting!.SnmpAuthenticationAlgorithm = value,
                () => _currentDiscoverySetting!.SnmpAuthenticationAlgorithm,
                algorithm => true);

            // The "password" type masks the passphrase as it is typed.
            RenderTextField(builder, 19, "inputSnmpAuthenticationPassphrase", "SNMP authentication passphrase", "password", !_isAuthenticationEnabled,
                _currentDiscoverySetting.SnmpAuthenticationPassphrase,
                value => _currentDiscoverySetting!.SnmpAuthenticationPassphrase = value,
                () => _currentDiscoverySetting!.SnmpAuthenticationPassphrase);

            // Offered in full, but disabled unless the security level includes encryption.
            RenderSelectField(builder, 20, "inputSnmpPrivacyAlgorithm", "SNMP privacy algorithm", "form-control", !_isEncryptionEnabled,
                _currentDiscoverySetting.SnmpPrivacyAlgorithm,
                value => _currentDiscoverySetting!.SnmpPrivacyAlgorithm = value,
                () => _currentDiscoverySetting!.SnmpPrivacyAlgorithm,
                algorithm => true);

            RenderTextField(builder, 21, "inputSnmpPrivacyPassphrase", "SNMP privacy passphrase", "password", !_isEncryptionEnabled,
                _currentDiscoverySetting.SnmpPrivacyPassphrase,
                value => _currentDiscoverySetting!.SnmpPrivacyPassphrase = value,
                () => _currentDiscoverySetting!.SnmpPrivacyPassphrase);

            // Same 1 to 60 second browser range as the automatic discovery timeout, stored in a
            // separate DTO property.
            RenderNumberField(builder, 22, "inputSnmpTimeout", "Timeout (seconds)", "1", "60",
                _currentDiscoverySetting.SnmpTimeout_S,
                value => _currentDiscoverySetting!.SnmpTimeout_S = value,
                () => _currentDiscoverySetting!.SnmpTimeout_S);

            // Zero is allowed here, unlike the other number fields, with an upper bound of 10.
            RenderNumberField(builder, 23, "inputSnmpRetryNumber", "Retry number", "0", "10",
                _currentDiscoverySetting.SnmpRetryNumber,
                value => _currentDiscoverySetting!.SnmpRetryNumber = value,
                () => _currentDiscoverySetting!.SnmpRetryNumber);

            builder.CloseElement();
        }

        /// <summary>
        /// Builds a button of the card header
        /// </summary>
        private void RenderToolButton(RenderTreeBuilder builder, int sequence, string cssClass, string iconClass, string text, Func<Task> onClick)
        {
            // Each helper call opens a region at the caller's sequence number (11 and 13 here);
            // sequence numbers inside a region start again at 0, so the same helper can be used
            // many times in one builder.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "class", cssClass);
            // Created with the page as receiver, so the page re-renders once the awaited handler
            // finishes.
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddMarkupContent(3, $"<i class=\"{iconClass}\"></i> ");
            builder.AddContent(4, _localize[text].Value);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Builds a labelled field for an integer setting
        /// </summary>
        private void RenderNumberField(RenderTreeBuilder builder, int sequence, string id, string label, string min, string max,
            int value, Action<int> setValue, Expression<Func<int>> valueExpression)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-group");
            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "for", id);
            builder.AddContent(4, _localize[label].Value);
            builder.CloseElement();
            // All number helpers bind int values; the sequence numbers inside the region restart
            // at 0 as in RenderToolButton.
            builder.OpenComponent<InputNumber<int>>(5);
            builder.AddAttribute(6, "class", "form-control");
            builder.AddAttribute(7, "id", id);
            builder.AddAttribute(8, "min", min);
            builder.AddAttribute(9, "max", max);
            // Passed to InputNumber as an extra attribute, so it reaches the input element and
            // fires on every keystroke, unlike ValueChanged.
            builder.AddAttribute(10, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSettingChanged));
            builder.AddAttribute(11, "Value", value);
            // Writes the parsed value into the DTO through the caller's lambda.
            builder.AddAttribute(12, "ValueChanged", EventCallback.Factory.Create<int>(this, setValue));
            // InputNumber needs this expression to name the bound field for validation; it throws
            // if the expression is missing.
            builder.AddAttribute(13, "ValueExpression", valueExpression);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Builds a labelled field for a text setting
        /// </summary>
        private void RenderTextField(RenderTreeBuilder builder, int sequence, string id, string label, string? type, bool? disabled,
            string value, Action<string> setValue, Expression<Func<string>> valueExpression)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-group");
            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "for", id);
            builder.AddContent(4, _localize[label].Value);
            builder.CloseElement();
            builder.OpenComponent<InputText>(5);
            builder.AddAttribute(6, "class", "form-control");
            // Without a type the InputText keeps its default text input; only the passphrase
            // fields pass "password".
            if (type != null)
            {
                builder.AddAttribute(7, "type", type);
            }
            builder.AddAttribute(8, "id", id);
            // A null flag leaves the attribute out; true disables the field, and Blazor leaves a
            // false boolean attribute out of the markup.
            if (disabled.HasValue)
            {
                builder.AddAttribute(9, "disabled", disabled.Value);
            }
            // Marks the form as changed on each keystroke, in the same way as in
            // RenderNumberField.
            builder.AddAttribute(10, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSettingChanged));
            builder.AddAttribute(11, "Value", value);
            // Stores the edited text in the DTO through the caller's lambda.
            builder.AddAttribute(12, "ValueChanged", EventCallback.Factory.Create<string>(this, setValue));
            builder.AddAttribute(13, "ValueExpression", valueExpression);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Builds a labelled drop down list for an enumerated setting
        /// </summary>
        private void RenderSelectField<TEnum>(RenderTreeBuilder builder, int sequence, string id, string label, string cssClass, bool? disabled,
            TEnum value, Action<TEnum> setValue, Expression<Func<TEnum>> valueExpression, Func<TEnum, bool> isOptionShown)
            where TEnum : struct, Enum
        {
            // Works for any enum property; the caller's predicate decides which enum values become
            // options.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-group");
            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "for", id);
            builder.AddContent(4, _localize[label].Value);
            builder.CloseElement();
            builder.OpenComponent<InputSelect<TEnum>>(5);
            builder.AddAttribute(6, "class", cssClass);
            builder.AddAttribute(7, "id", id);
            if (disabled.HasValue)
            {
                // Same null/true/false handling as the disabled flag in RenderTextField.
                builder.AddAttribute(8, "disabled", disabled.Value);
            }
            builder.AddAttribute(9, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSettingChanged));
            // The current enum value that the select shows as chosen.
            builder.AddAttribute(10, "Value", value);
            builder.AddAttribute(11, "ValueChanged", EventCallback.Factory.Create<TEnum>(this, setValue));
            builder.AddAttribute(12, "ValueExpression", valueExpression);
            // The options are rebuilt on every render, in the order Enum.GetValues returns them.
            builder.AddAttribute(13, "ChildContent", (RenderFragment)(optionBuilder =>
            {
                foreach (TEnum option in Enum.GetValues<TEnum>())
                {
                    // For example, the SNMP version list passes a predicate that is false for
                    // Version2, so that value gets no option element.
                    if (isOptionShown(option))
                    {
                        optionBuilder.OpenElement(0, "option");
                        // The enum value is stored as the option's value, and InputSelect converts
                        // the chosen option back to TEnum when the selection changes.
                        optionBuilder.AddAttribute(1, "value", (object)option);
                        // The option text comes from the GetDescription extension, not from the
                        // enum name.
                        optionBuilder.AddContent(2, option.GetDescription());
                        optionBuilder.CloseElement();
                    }
                }
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }
        #endregion

        #region IListener<...> Implementation
        /// <summary>
        /// Handle for the DiscoverySettingUpdatedWebAssemblySignal
        /// </summary>
        public async void Handle(DiscoverySettingUpdatedWebAssemblySignal obj)
        {
            // Writes the received signal to the browser console before reloading.
            Console.WriteLine($"DiscoverySettingUpdatedWebAssemblySignal : {obj}");
            // Reloads the setting from the server, replacing the DTO the form is bound to and
            // discarding any unsaved edits.
            await RefreshDiscoverySettings();
        }
        #endregion

        #endregion

    }
}
