/*
 * Loads the current account setting from the setting service into an edit form, validates and
 * saves it, and shows a localized success or error message. Each refresh replaces both the DTO and
 * the EditContext bound to it. When an account-setting-updated signal arrives, the form reloads
 * the same way.
 */
using Allanor.WaveManager.Client.Extensions;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Components.UserComponents
{
    public partial class AdvancedAccountSettingComponent : WMComponentBase,
        IListener<AccountSettingUpdatedWebAssemblySignal>
    {
        [Inject]
        private IStringLocalizer<AdvancedAccountSettingComponent> _localize { get; set; }
        [Inject]
        private AdvancedAccountSettingService _accountSettingService { get; set; }

        private EditContext _editContext;
        private AccountSettingDTO _currentAdvancedAccountSettingDTO;
        private bool _isUpdateInProgress = false;
        private string _successMessage;
        private string _errorMessage;

        protected async override Task OnInitializedAsync()
        {
            await RefreshAdvancedAccountSetting();
            base.OnInitializedAsync();
        }

        private async Task RefreshAdvancedAccountSetting()
        {
            _currentAdvancedAccountSettingDTO = await _accountSettingService.GetCurrentItemAsync();
            // A new EditContext is needed because the DTO instance was replaced; the old context
            // would keep validating the previous object.
            _editContext = new EditContext(_currentAdvancedAccountSettingDTO);
            this.StateHasChanged();
        }

        private async void SaveChanges()
        {
            // Clearing both messages first means only the result of this attempt is shown. If
            // validation fails, nothing else changes.
            _errorMessage = string.Empty;
            _successMessage = string.Empty;

            if (_editContext.Validate())
            {
                // The flag is set and a render is forced before the await, so the UI can show the
                // update in progress while the request runs.
                _isUpdateInProgress = true;
                StateHasChanged();
                UpdateOperationResponseDTO r = await _accountSettingService.UpdateItemAPI(_currentAdvancedAccountSettingDTO);
                // A null response gets a generic message, while a response with IsUpdated false
                // carries the server's error text.
                if (r != null)
                {
                    if (r.IsUpdated)
                    {
                        _successMessage = _localize["Account settings successfully updated"];
                    }
                    else
                    {
                        _errorMessage = _localize["An error has occured during updating the account setting, error : " + r.ErrorMessage];
                    }
                }
                else
                    _errorMessage = _localize["An error has occured during updating the account setting"];
                // The flag is reset after any outcome that got past validation.
                _isUpdateInProgress = false;
                StateHasChanged();
            }
        }


        public async void Handle(AccountSettingUpdatedWebAssemblySignal obj)
        {
            // Reloading replaces the bound DTO, so any unsaved edits in the form are discarded.
            await RefreshAdvancedAccountSetting();
            this.StateHasChanged();
        }
    }
}
