/*
 * A Blazor settings card that loads the discovery settings from DiscoverySettingService into a
 * local DTO and renders it through a hand-built render tree. The card has Save and Reset buttons
 * and an EditForm whose fields are produced by three helper builders, one each for numbers, text
 * and enum selects. Every input writes straight into _currentDiscoverySetting through its
 * ValueChanged callback, and its oninput handler raises _isSettingUpdated, which highlights the
 * Save button. Save sends the local DTO to the server. Reset first asks for confirmation in a
 * modal and then calls the reset API. When a DiscoverySettingUpdatedWebAssemblySignal arrives, the
 * settings are reloaded and the highlight is cleared. Until the first load finishes, the DTO is
 * null and only a spinner is rendered.
 */
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Shared;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Blazored.Modal;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Client.Components.SettingComponents
{
    /// <summary>
    /// Implementing IListener makes Handle the entry point for settings-updated signals, which come
    /// in alongside the user's own clicks.
    /// </summary>
    public class DiscoverySettingComponent : WMComponentBase, IListener<DiscoverySettingUpdatedWebAssemblySignal>
    {
        [Parameter]
        public EventCallback<DiscoverySettingDTO> SaveDiscoverySettingChanges { get; set; }
        [Inject] private IStringLocalizer<DiscoverySettingComponent> _localize { get; set; }
        [Inject] private IModalService _modalService { get; set; }
        [Inject] private IToastService _toastService { get; set; }
        [Inject] private DiscoverySettingService _discoverySettingService { get; set; }
        [Inject] IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// Set by any field's oninput and cleared only by RefreshDiscoverySettings; it chooses the
        /// Save button's CSS class.
        /// </summary>
        private bool _isSettingUpdated;

        /// <summary>
        /// A new DTO built from the service's current item, and the instance that every form field
        /// binds to. It stays null until the first refresh, and BuildRenderTree checks it for null
        /// to decide whether to show the spinner.
        /// </summary>
        private DiscoverySettingDTO _currentDiscoverySetting;
        #region Private methods

        /// <summary>
        /// Derived flags that enable or disable the SNMPv3 fields. Version3 with level None gives
        /// security on but authentication and encryption off. Version3 with
        /// EncryptionAuthentication turns all three on. Any other version turns all three off.
        /// </summary>
        private bool _isSecurityEnabled => _currentDiscoverySetting.SnmpVersion == ESnmpVersion.Version3;
        private bool _isAuthenticationEnabled => _isSecurityEnabled && _currentDiscoverySetting.SnmpSecurityLevel != ESnmpSecurityLevel.None;
        private bool _isEncryptionEnabled => _isSecurityEnabled && _currentDiscoverySetting.SnmpSecurityLevel == ESnmpSecurityLevel.EncryptionAuthentication;

        /// <summary>
        /// Common method that initializes the component on start
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // Runs before the first data render, so the spinner branch of BuildRenderTree covers
            // the time until this await finishes.
            await RefreshDiscoverySettings();
        }

        /// <summary>
        /// Reestablish the local SNMP settings
        /// </summary>
        private async Task RefreshDiscoverySettings()
        {
            // The cache is refreshed before GetCurrentItemAsync so that the item read next
            // reflects the service's latest state.
            await _discoverySettingService.RefreshCacheAsync();

            DiscoverySettingDTO discoverySettingDTO = await _discoverySettingService.GetCurrentItemAsync();
            _currentDiscoverySetting = new DiscoverySettingDTO(discoverySettingDTO);

            _currentDiscoverySetting.SnmpSecurityLevel = ESnmpSecurityLevel.EncryptionAuthentication;

            // Handle calls this method from outside a Blazor event callback, so StateHasChanged is
            // needed to redraw the reloaded values and the un-highlighted Save button.
            _isSettingUpdated = false;
            StateHasChanged();
        }

        /// <summary>
        /// Saves the changes made on the SNMP settings
        /// </summary>
        private async Task OnSaveChangesClicked()
        {
            // Sends the whole local DTO, not just the changed fields. A null response means no
            // server answer. On success no toast is shown.
            UpdateOperationResponseDTO? updateOperationResponse = await _discoverySettingService.UpdateItemAPI(_currentDiscoverySetting);
            if (updateOperationResponse is null)
            {
                _toastService.ShowError(_localize["No response from server"]);
            }
            else
            {
                if (!updateOperationResponse.IsUpdated)
                {
                    _toastService.ShowError(_localize["An error has occured, error : " + updateOperationResponse.ErrorMessage]);
                }
            }
        }

        /// <summary>
        /// Resets the local SNMP settings
        /// </summary>
        private async Task OnResetClicked()
        {
            // The ConfirmationComponent modal reads its message from the "Text" parameter.
            ModalParameters parameters = new ModalParameters();

            parameters.Add("Text", _localize["Do you really want to reset the local discovery settings ?"].Value);

            var msgBox = _modalService.Show<ConfirmationComponent>(_localize["Reset local discovery settings"], parameters);
            // Awaiting Result suspends this handler until the user closes the modal.
            var result = await msgBox.Result;

            // The reset goes ahead only when the modal was not cancelled and returned exactly the
            // string "OKResult". Any other data, including null, does nothing.
            if (result != null && !result.Cancelled)
            {
                if (result.Data?.ToString() == "OKResult")
                {
                    // This handler does not reload the local DTO after the reset call.
                    ResetOperationResponseDTO? resetOperrationResponse = await _discoverySettingService.ResetItemAPI();
                    if (resetOperrationResponse is null)
                    {
                        _toastService.ShowError(_localize["No response from server"]);
                    }
                    else
                    {
                        if (resetOperrationResponse.IsReset)
                        {
                            _toastService.ShowSuccess(_localize["The local discovery settings have been reset successfully."]);
                        }
                        else
                        {
                            _toastService.ShowError(_localize["An error has occured, error : " + resetOperrationResponse.ErrorMessage]);
                        }
                    }
                }
            }
        }
        #endregion


        /// <summary>
        /// Updates the local settings value if the user has changed the SNMP settings
        /// </summary>
        private void OnSettingChanged()
        {
            // Only raises the flag and re-renders. The value itself is written by the field's
            // ValueChanged callback.
            _isSettingUpdated = true;
            StateHasChanged();
        }

        /// <summary>
        /// Updates the local SNMP settings if they have been modified
        /// </summary>
        /// <param name="obj">The signal with the newly modified SNMP settings</param>
        public async void Handle(DiscoverySettingUpdatedWebAssemblySignal obj)
        {
            // The signal's contents are only logged. Either way, the reload fetches the settings
            // from the service rather than reading them from the signal.
            Console.WriteLine($"DiscoverySettingUpdatedWebAssemblySignal : {obj}");
            await RefreshDiscoverySettings();
        }

        /// <summary>
        /// Renders the discovery settings card
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals so that Blazor's diff can match frames between
            // renders. The spinner branch uses 2, and the loaded branch uses 3 to 20.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "card me-md-2");
            if (_currentDiscoverySetting is null)
            {
                builder.OpenComponent<SpinnerComponent>(2);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "card-header d-flex flex-row align-items-center");
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", " card-tools ms-auto");

                builder.OpenElement(7, "button");
                // A warning-styled Save button signals unsaved edits since the last refresh.
                builder.AddAttribute(8, "class", _isSettingUpdated ? "btn btn-warning" : "btn btn-outline-secondary");
                // The component is passed as the receiver, so Blazor re-renders it after the async
                // handler completes.
                builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSaveChangesClicked));
                builder.AddContent(10, _localize["Save"].Value);
                builder.CloseElement();

                // A non-breaking space separates the two buttons.
                builder.AddMarkupContent(11, " &nbsp; ");

                builder.OpenElement(12, "button");
                builder.AddAttribute(13, "class", "btn btn-outline-secondary");
                builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnResetClicked));
                builder.AddContent(15, _localize["Reset"].Value);
                builder.CloseElement();

                // Closes the card-tools div and then the card-header div, in that order.
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(16, "div");
                builder.AddAttribute(17, "class", "card-body overflow-auto");
                builder.OpenComponent<EditForm>(18);
                builder.AddComponentParameter(19, "Model", _currentDiscoverySetting);
                // The EditContext the form passes in is ignored. The form's content is built from
                // _currentDiscoverySetting alone.
                builder.AddComponentParameter(20, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder => BuildDiscoveryForm(formBuilder)));
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Renders the content of the discovery settings form
        /// </summary>
        private void BuildDiscoveryForm(RenderTreeBuilder builder)
        {
            // DataAnnotationsValidator checks the DTO's data annotations when the form validates,
            // and ValidationSummary lists the resulting messages above the fieldsets.
            builder.OpenComponent<DataAnnotationsValidator>(0);
            builder.CloseComponent();
            builder.OpenComponent<ValidationSummary>(1);
            builder.CloseComponent();

            builder.OpenElement(2, "fieldset");
            builder.AddAttribute(3, "class", "form-group border p-3");
            builder.OpenElement(4, "legend");
            builder.AddAttribute(5, "class", "w-auto h3");
            builder.AddContent(6, _localize["Automatic discovery"].Value);
            builder.CloseElement();
            // Each helper call takes a single outer sequence number, here 7, and numbers its own
            // frames inside a region.
            BuildNumberField(builder, 7, "inputUdapTimeout", "Timeout (seconds)", "1", "60",
                _currentDiscoverySetting.UdapTimeout_S, value => _currentDiscoverySetting.UdapTimeout_S = value, () => _currentDiscoverySetting.UdapTimeout_S);
            // Closes the "Automatic discovery" fieldset.
            builder.CloseElement();

            builder.OpenElement(8, "fieldset");
            builder.AddAttribute(9, "class", "form-group border p-3");
            builder.OpenElement(10, "legend");
            builder.AddAttribute(11, "class", "w-auto h3");
            builder.AddContent(12, _localize["Remote discovery"].Value);
            builder.CloseElement();

            BuildNumberField(builder, 13, "inputSnmpPort", "SNMP port", "1", "65535",
                _currentDiscoverySetting.SnmpPort, value => _currentDiscoverySetting.SnmpPort = value, () => _currentDiscoverySetting.SnmpPort);

            // The version list is filtered to leave Version2 out. Passing null for isDisabled
            // keeps the select always enabled.
            BuildSelectField(builder, 14, "inputSnmpVersion", "SNMP version", "form-select", null,
                _currentDiscoverySetting.SnmpVersion, value => _currentDiscoverySetting.SnmpVersion = value, () => _currentDiscoverySetting.SnmpVersion,
                version => version != ESnmpVersion.Version2);

            BuildTextField(builder, 15, "inputSnmpReadCommunity", "SNMP read community", null, null,
                _currentDiscoverySetting.SnmpReadCommunity, value => _currentDiscoverySetting.SnmpReadCommunity = value, () => _currentDiscoverySetting.SnmpReadCommunity);

            BuildTextField(builder, 16, "inputSnmpWriteCommunity", "SNMP write community", null, null,
                _currentDiscoverySetting.SnmpWriteCommunity, value => _currentDiscoverySetting.SnmpWriteCommunity = value, () => _currentDiscoverySetting.SnmpWriteCommunity);

            // Passing null for inputType renders a plain text input. The field is disabled unless
            // the SNMP version is Version3.
            BuildTextField(builder, 17, "inputSnmpSecurityName ", "SNMP user", null, !_isSecurityEnabled,
                _currentDiscoverySetting.SnmpSecurityName, value => _currentDiscoverySetting.SnmpSecurityName = value, () => _currentDiscoverySetting.SnmpSecurityName);

            // The always-true filter lists every authentication algorithm. The control is enabled
            // only when the version is Version3 and the security level is not None.
            BuildSelectField(builder, 18, "inputSnmpAuthenticationAlgorithm", "SNMP authentication algorithm", "form-control", !_isAuthenticationEnabled,
                _currentDiscoverySetting.SnmpAuthenticationAlgorithm, value => _currentDiscoverySetting.SnmpAuthenticationAlgorithm = value, () => _currentDiscoverySetting.SnmpAuthenticationAlgorithm,
                _ => true);

            // The "password" type masks the passphrase as it is typed.
            BuildTextField(builder, 19, "inputSnmpAuthenticationPassphrase", "SNMP authentication passphrase", "password", !_isAuthenticationEnabled,
                _currentDiscoverySetting.SnmpAuthenticationPassphrase, value => _currentDiscoverySetting.SnmpAuthenticationPassphrase = value, () => _currentDiscoverySetting.SnmpAuthenticationPassphrase);

            // Enabled only for Version3 with EncryptionAuthentication.
            BuildSelectField(builder, 20, "inputSnmpPrivacyAlgorithm", "SNMP privacy algorithm", "form-control", !_isEncryptionEnabled,
                _currentDiscoverySetting.SnmpPrivacyAlgorithm, value => _currentDiscoverySetting.SnmpPrivacyAlgorithm = value, () => _currentDiscoverySetting.SnmpPrivacyAlgorithm,
                _ => true);

            BuildTextField(builder, 21, "inputSnmpPrivacyPassphrase", "SNMP privacy passphrase", "password", !_isEncryptionEnabled,
                _currentDiscoverySetting.SnmpPrivacyPassphrase, value => _currentDiscoverySetting.SnmpPrivacyPassphrase = value, () => _currentDiscoverySetting.SnmpPrivacyPassphrase);

            BuildNumberField(builder, 22, "inputSnmpTimeout", "Timeout (seconds)", "1", "60",
                _currentDiscoverySetting.SnmpTimeout_S, value => _currentDiscoverySetting.SnmpTimeout_S = value, () => _currentDiscoverySetting.SnmpTimeout_S);

            // Retries may be zero, unlike the timeouts, whose minimum is 1.
            BuildNumberField(builder, 23, "inputSnmpRetryNumber", "Retry number", "0", "10",
                _currentDiscoverySetting.SnmpRetryNumber, value => _currentDiscoverySetting.SnmpRetryNumber = value, () => _currentDiscoverySetting.SnmpRetryNumber);

            // Closes the "Remote discovery" fieldset.
            builder.CloseElement();
        }

        /// <summary>
        /// Renders a labelled numeric input bound to a setting
        /// </summary>
        private void BuildNumberField(RenderTreeBuilder builder, int sequence, string id, string label, string min, string max,
            int value, Action<int> setValue, Expression<Func<int>> valueExpression)
        {
            // OpenRegion gives this call its own sequence space. Inner numbers 0 to 13 can then
            // repeat across every field without clashing with one another or with the caller's
            // numbers.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-group");
            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "for", id);
            builder.AddContent(4, _localize[label].Value);
            builder.CloseElement();
            builder.OpenComponent<InputNumber<int>>(5);
            builder.AddComponentParameter(6, "class", "form-control");
            builder.AddComponentParameter(7, "id", id);
            // min and max are not InputNumber parameters, so they are passed through as HTML
            // attributes and only constrain the browser's input control.
            builder.AddComponentParameter(8, "min", min);
            builder.AddComponentParameter(9, "max", max);
            // oninput also goes through as an attribute and fires on each keystroke. InputNumber
            // commits the value through ValueChanged on change, so the Save highlight can appear
            // before the value is written.
            builder.AddComponentParameter(10, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSettingChanged));
            builder.AddComponentParameter(11, "Value", value);
            builder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create(this, setValue));
            // ValueExpression tells the EditContext which model field this input belongs to, so
            // validation messages attach to that field.
            builder.AddComponentParameter(13, "ValueExpression", valueExpression);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders a labelled text input bound to a setting
        /// </summary>
        private void BuildTextField(RenderTreeBuilder builder, int sequence, string id, string label, string? inputType, bool? isDisabled,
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
            builder.AddComponentParameter(6, "class", "form-control");
            // The type attribute is added only when one is supplied. Otherwise InputText renders
            // its default text input.
            if (inputType is not null)
            {
                builder.AddComponentParameter(7, "type", inputType);
            }
            builder.AddComponentParameter(8, "id", id);
            // With null, no disabled attribute is emitted at all. With false, the attribute is
            // given the value false.
            if (isDisabled.HasValue)
            {
                builder.AddComponentParameter(9, "disabled", isDisabled.Value);
            }
            builder.AddComponentParameter(10, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSettingChanged));
            builder.AddComponentParameter(11, "Value", value);
            builder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create(this, setValue));
            builder.AddComponentParameter(13, "ValueExpression", valueExpression);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders a labelled selection list of enum values bound to a setting
        /// </summary>
        private void BuildSelectField<TEnum>(RenderTreeBuilder builder, int sequence, string id, string label, string cssClass, bool? isDisabled,
            TEnum value, Action<TEnum> setValue, Expression<Func<TEnum>> valueExpression, Func<TEnum, bool> isListed) where TEnum : struct, Enum
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-group");
            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "for", id);
            builder.AddContent(4, _localize[label].Value);
            builder.CloseElement();
            builder.OpenComponent<InputSelect<TEnum>>(5);
            builder.AddComponentParameter(6, "class", cssClass);
            builder.AddComponentParameter(7, "id", id);
            if (isDisabled.HasValue)
            {
                builder.AddComponentParameter(8, "disabled", isDisabled.Value);
            }
            // Marks the setting as changed as soon as the select raises an input event.
            builder.AddComponentParameter(9, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSettingChanged));
            builder.AddComponentParameter(10, "Value", value);
            builder.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create(this, setValue));
            builder.AddComponentParameter(12, "ValueExpression", valueExpression);
            // The options are rendered as the select's child content, built fresh each time the
            // select renders.
            builder.AddComponentParameter(13, "ChildContent", (RenderFragment)(optionsBuilder =>
            {
                // Goes through every value of the enum in declaration order and keeps those the
                // caller's isListed predicate accepts.
                foreach (TEnum option in Enum.GetValues<TEnum>())
                {
                    if (isListed(option))
                    {
                        optionsBuilder.OpenElement(0, "option");
                        // The option's value is the enum value, which InputSelect parses back into
                        // TEnum. The visible text comes from the GetDescription extension.
                        optionsBuilder.AddAttribute(1, "value", option);
                        optionsBuilder.AddContent(2, ((Enum)option).GetDescription());
                        optionsBuilder.CloseElement();
                    }
                }
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }
    }
}
