/*
 * Blazor page for editors that loads the current command setting into an editable DTO, validates
 * and saves it, or resets it on the server after a confirmation dialog. The delayed status update
 * time is stored as a UTC time of day and edited as a local TimeOnly. OnParametersSetAsync
 * converts it to local time and OnStatusSettingsUpdateTimeChanged converts it back.
 * _isSettingUpdated is set by any edit and cleared whenever RefreshCommandSettings reloads the
 * setting. A CommandSettingUpdatedWebAssemblySignal goes to Handle, which reloads the setting and
 * converts the time again.
 */
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Services.HttpServices;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Blazored.Modal;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Pages
{
    [Route(PAGE_URL)]
    [Authorize(Policy = "IsEditor")]

    public partial class CommandSettingPage : WMComponentBase, IListener<CommandSettingUpdatedWebAssemblySignal>
    {
        #region Constants
        public const string PAGE_URL = "/Settings/Command";
        #endregion
        #region Fields
        /// <summary>
        /// True once the user has edited a field since the last load; RefreshCommandSettings clears
        /// it and a successful save here does not.
        /// </summary>
        private bool _isSettingUpdated;
        private CommandSettingDTO _currentCommandSetting;
        /// <summary>
        /// Local-time view of DelayedStatusSettingUpdateTime_Utc, bound to the time input; null
        /// means the input is empty.
        /// </summary>
        private TimeOnly? _delayTimeOnly;
        #endregion

        #region Services
        [Inject]
        IStringLocalizer<CommandSettingPage> _localize { get; set; }
        [Inject]
        IModalService _modalService { get; set; }
        [Inject]
        IToastService _toastService { get; set; }

        [Inject]
        CommandSettingService _commandSettingService { get; set; }
        #endregion
        #region Parameters
        [Parameter]
        public EventCallback<CommandSettingDTO> SaveCommandSettingChanges { get; set; }
        #endregion

        #region Methods
        protected override async Task OnInitializedAsync()
        {
            await RefreshCommandSettings();
        }
        protected override async Task OnParametersSetAsync()
        {
            // Needs _currentCommandSetting already loaded; Blazor awaits OnInitializedAsync before
            // calling this. The UTC time of day is placed on today's UTC date so ToLocalTime
            // applies today's offset: 02:30 UTC at +02:00 gives 04:30 local.
            DateTime timeUTC = DateTime.UtcNow.Date.Add(_currentCommandSetting.DelayedStatusSettingUpdateTime_Utc);
            _delayTimeOnly = TimeOnly.FromTimeSpan(timeUTC.ToLocalTime().TimeOfDay);
            StateHasChanged();
        }
        private void OnStatusSettingsUpdateTimeChanged(ChangeEventArgs args)
        {
            // A cleared time input leaves the stored UTC time as it was and does not mark the
            // setting as edited.
            if (!_delayTimeOnly.HasValue)
            {
                return;
            }

            // This reverses the conversion above: local time on today's date, then back to UTC
            // time of day.
            DateTime timeUTC = DateTime.Now.Date.Add(_delayTimeOnly.Value.ToTimeSpan());
            // Only the time of day is kept, so a wrap past midnight is dropped: 01:00 local at
            // +02:00 becomes 23:00 of the previous UTC day, stored as 23:00.
            _currentCommandSetting.DelayedStatusSettingUpdateTime_Utc = timeUTC.ToUniversalTime().TimeOfDay;
            OnSettingChanged(args);
        }
        private async Task RefreshCommandSettings()
        {
            var commandSetting = await _commandSettingService.GetCurrentItemAsync();
            // The form edits this new DTO built from the fetched item, and the page now matches
            // the server, so the edit flag is reset.
            _currentCommandSetting = new CommandSettingDTO(commandSetting);
            _isSettingUpdated = false;
            StateHasChanged();
        }
        /// <summary>
        /// Filled by IsCurrentCommandModelValid; it is cleared on every check, so it only holds the
        /// errors from the latest attempt.
        /// </summary>
        private List<String> _currentCommandSettingErrors = new List<string>();
        private bool IsCurrentCommandModelValid()
        {
            _currentCommandSettingErrors.Clear();
            // Equal values pass. For example, Timeout_S 30 with PresignedUrlTimeout_S 60 fails,
            // and 60 with 60 passes.
            if (_currentCommandSetting.Timeout_S < _currentCommandSetting.PresignedUrlTimeout_S)
            {
                _currentCommandSettingErrors.Add(_localize["The command timeout must be greater than the presigned URL timeout"]);
            }
            if (_currentCommandSettingErrors.Any())
            {
                // Re-renders so the page can show the new error list before the save is refused.
                StateHasChanged();
                return false;
            }
            return true;

        }
        private async Task OnSaveChangesClicked()
        {
            if (IsCurrentCommandModelValid())
            {
                // Sent only when validation passes. A successful update shows no toast and does
                // not reload the page's values.
                var response = await _commandSettingService.UpdateItemAPI(_currentCommandSetting);
                if (response != null)
                {
                    // A reply with IsUpdated false shows its ErrorMessage; a null reply is treated
                    // as no answer from the server.
                    if (response.IsUpdated is false)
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
        async Task OnResetClicked()
        {

            var parameters = new ModalParameters();
            parameters.Add("Text", _localize["Do you really want to reset the command settings ?"].Value);

            // Waits until the dialog closes. The reset goes ahead only if the dialog was not
            // cancelled and returned the text "OKResult".
            var result = await _modalService.Show<ConfirmationComponent>(_localize["Reset command settings"], parameters).Result;
            if (result != null && result.Cancelled is false)
            {
                var message = result.Data?.ToString();
                if (message == "OKResult")
                {
                    // Resets the setting on the server; this method does not reload
                    // _currentCommandSetting itself.
                    var response = await _commandSettingService.ResetItemAPI();
                    if (response != null)
                    {
                        if (response.IsReset)
                        {
                            _toastService.ShowSuccess(_localize["The command settings have been reset successfully."]);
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
        private void OnSettingChanged(ChangeEventArgs args)
        {
            // Any change event marks unsaved edits and re-renders so the page reflects the flag.
            _isSettingUpdated = true;
            StateHasChanged();
        }


        /// <summary>
        /// The signal interface returns void, hence async void. Any exception after the await is
        /// not observed by the caller. The local time is converted again from the reloaded
        /// setting.
        /// </summary>
        public async void Handle(CommandSettingUpdatedWebAssemblySignal obj)
        {
            await RefreshCommandSettings();
            await OnParametersSetAsync();
            StateHasChanged();
        }

        #region JSInterop
        [Inject]
        private IJSRuntime? JSRuntime { get; set; }
        #endregion
        #endregion
    }
}
