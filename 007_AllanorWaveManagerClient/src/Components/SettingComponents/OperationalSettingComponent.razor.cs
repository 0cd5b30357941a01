/*
 * Edits the operational timing, SNMP and data-collection settings in a form and saves them to the
 * server. The current setting is fetched after a cache refresh into a component-owned instance,
 * which the form edits while a dirty flag tracks changes. Saving runs a validation pass that
 * collects every broken rule into a list for display, and it calls the update API only when that
 * list is empty. Reset asks for confirmation in a modal first. An operational-setting-updated
 * signal reloads the form and clears the dirty flag, which is the only place the flag is reset.
 */
#nullable disable
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Blazored.Modal;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Microsoft.AspNetCore.Components.Web;

namespace Allanor.WaveManager.Client.Components.SettingComponents
{
    public partial class OperationalSettingComponent
        : WMComponentBase, IListener<OperationalSettingUpdatedWebAssemblySignal>
    {
        #region parameters
        [Parameter] public EventCallback<OperationalSettingDTO> SaveOperationnalSettingChanges { get; set; }
        #endregion

        #region dependancy injection
        [Inject] private IStringLocalizer<OperationalSettingComponent> _localize { get; set; }
        [Inject] private IToastService _toastService { get; set; }
        [Inject] private IModalService _modalService { get; set; }
        [Inject] private OperationalSettingService _operationalSettingService { get; set; }
        #endregion
        #region fields
        /// <summary>
        /// Set by OnSettingChanged and cleared only by RefreshOperationalSettings, so it stays true
        /// after a save until the update signal triggers a reload.
        /// </summary>
        private bool _isSettingUpdated;


        private OperationalSettingDTO? _currentOperationalSetting;
        /// <summary>
        /// Refilled by each validation run; the form can show several messages at once because
        /// every check runs.
        /// </summary>
        List<string> _currentOperationalSettingErrors = new List<string>();
        #endregion

        protected override async Task OnInitializedAsync()
        {
            await RefreshOperationalSettings();
        }

        /// <summary>
        /// Shared by initialization and the signal handler; it re-renders itself because the
        /// handler does not.
        /// </summary>
        private async Task RefreshOperationalSettings()
        {
            await _operationalSettingService.RefreshCacheAsync();
            OperationalSettingDTO currentOperationalSetting = await _operationalSettingService.GetCurrentItemAsync();
            // Wraps the fetched setting in a new instance, so form edits change the component's
            // object and not the one the service returned.
            _currentOperationalSetting = new OperationalSettingDTO(currentOperationalSetting);
            _isSettingUpdated = false;
            StateHasChanged();
        }

        private bool IsCurrentOperationalModelValid()
        {
            // Cleared first so that messages from an earlier failed save do not pile up.
            _currentOperationalSettingErrors.Clear();
            // Each interval must be 1 to 999 and each timeout 1 to 9999; values at the bounds
            // pass.
            if (_currentOperationalSetting.DiscoveringProductsInterval_S < 1 || _currentOperationalSetting.DiscoveringProductsInterval_S > 999)
            {
                _currentOperationalSettingErrors.Add(_localize["The time of discovery (Main) must be between 1 and 999 ms"]);
            }
            if (_currentOperationalSetting.PollingProductsInterval_S < 1 || _currentOperationalSetting.PollingProductsInterval_S > 999)
            {
                _currentOperationalSettingErrors.Add(_localize["The time of refresh (Main) must be between 1 and 999 ms"]);
            }
            if (_currentOperationalSetting.DataCollectionInterval_S < 1 || _currentOperationalSetting.DataCollectionInterval_S > 999)
            {
                _currentOperationalSettingErrors.Add(_localize["The time of association (Main) must be between 1 and 999 ms"]);
            }
            if (_currentOperationalSetting.DiscoveringProductsTimeOut_Ms < 1 || _currentOperationalSetting.DiscoveringProductsTimeOut_Ms > 9999)
            {
                _currentOperationalSettingErrors.Add(_localize["The discovery timeout (Main) must be between 10 and 9999 ms"]);
            }
            // Cross-check between seconds and milliseconds: with an interval of 2 and a discovery
            // timeout of 3000, 3000 / 1000 = 3 and 2 < 3, so the error is added.
            if (_currentOperationalSetting.DiscoveringProductsInterval_S < _currentOperationalSetting.DiscoveringProductsTimeOut_Ms / 1000)
            {
                _currentOperationalSettingErrors.Add(_localize["The time of discovery (Main) must be greater than the discovery timeout"]);
            }
            if (_currentOperationalSetting.PollingProductsInterval_S < _currentOperationalSetting.SnmpTimeOut_Ms / 1000)
            {
                _currentOperationalSettingErrors.Add(_localize["The time of refresh (Main) must be greater than the SMNP timeout"]);
            }
            if (_currentOperationalSetting.DataCollectionInterval_S < _currentOperationalSetting.SnmpTimeOut_Ms / 1000)
            {
                _currentOperationalSettingErrors.Add(_localize["The time of association (Main) must be greater than the SMNP timeout"]);
            }
            if (_currentOperationalSetting.SnmpTimeOut_Ms < 1 || _currentOperationalSetting.SnmpTimeOut_Ms > 9999)
            {
                _currentOperationalSettingErrors.Add(_localize["The Snmp timeout (Snmp) must be between 10 and 9999 ms"]);
            }

            if (_currentOperationalSetting.SnmpRetryNumber < 0 || _currentOperationalSetting.SnmpRetryNumber > 10)
            {
                _currentOperationalSettingErrors.Add(_localize["The number of retry for Snmp (Snmp) must be between 0 and 10"]);
            }

            // A re-render is requested so the new messages appear; on success the list is already
            // empty.
            if (_currentOperationalSettingErrors.Any())
            {
                StateHasChanged();
                return false;
            }

            return true;
        }
        private async Task OnSaveChangesClicked()
        {
            // Telemetry transfer is forced off whenever data collection is off. This happens
            // before validation, so the change stays on the form model even if validation then
            // fails.
            if(!_currentOperationalSetting.IsDataCollectionEnabled)
            {
                _currentOperationalSetting.IsTelemetryTransferEnabled = false;
            }
            if (IsCurrentOperationalModelValid())
            {
                // No local success toast is shown; a successful save shows up as the reload caused
                // by the update signal.
                UpdateOperationResponseDTO response = await _operationalSettingService.UpdateItemAPI(_currentOperationalSetting);
                if (response != null)
                {
                    if (!response.IsUpdated)
                    {
                        _toastService.ShowError(response.ErrorMessage, _localize["An error was occured"]);
                    }
                }
                else
                {
                    _toastService.ShowError(_localize["No response from server"], _localize["An error was occured"]);
                }
            }
        }

        private async Task OnResetClicked()
        {
            var parameters = new ModalParameters();
            parameters.Add("Text", _localize["Do you really want to reset the operational settings ?"].Value);

            // Awaiting Result blocks until the user closes the modal.
            var modal = await _modalService.Show<ConfirmationComponent>(_localize["Reset operational settings"], parameters).Result;

            if (!modal.Cancelled)
            {
                // Proceeds only when the dialog is not cancelled and its returned data reads
                // exactly "OKResult"; any other value does nothing.
                if (modal.Data.ToString() == "OKResult")
                {
                    ResetOperationResponseDTO response = await _operationalSettingService.ResetItemAPI();

                    if (response != null)
                    {
                        if (response.IsReset)
                        {
                            // Reloading the form after a reset is left to the update signal
                            // handler.
                            _toastService.ShowSuccess(_localize["The operational settings have been reset successfully."], "");
                        }
                        else
                        {
                            _toastService.ShowError(_localize["An error has occured"], _localize["Reset operational settings"]);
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
        /// Marks the form dirty and redraws, so markup that depends on the flag reflects the
        /// change.
        /// </summary>
        private void OnSettingChanged()
        {
            _isSettingUpdated = true;
            StateHasChanged();
        }

        /// <summary>
        /// The listener interface returns void, so the handler is async void and any exception from
        /// the refresh is not returned to the caller.
        /// </summary>
        public async void Handle(OperationalSettingUpdatedWebAssemblySignal obj)
        {
            await RefreshOperationalSettings();
        }
    }
}
