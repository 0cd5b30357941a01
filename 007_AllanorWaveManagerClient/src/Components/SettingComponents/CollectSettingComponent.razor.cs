/*
 * Keeps an editable copy of the collect settings: it loads them from the settings service, tracks
 * whether the user has edited any field, and checks cross-field rules before sending an update.
 * While `_currentCollectSetting` is null the render tree shows a spinner. After that it shows the
 * form, a Save button highlighted once `_isSettingUpdated` is true, and any entries in
 * `_currentCollectSettingErrors`. Reset asks for confirmation in a modal before calling the
 * service. A settings-updated signal reloads the values through `Handle`, replacing any unsaved
 * edits.
 */
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Microsoft.AspNetCore.Components;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Microsoft.JSInterop;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Authorization;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using Blazored.Modal;

namespace Allanor.WaveManager.Client.Components.SettingComponents
{
    public partial class CollectSettingComponent: WMComponentBase, 
        Allanor.WaveManager.Shared.SignalR.IListener<CollectSettingUpdatedWebAssemblySignal>
    {
        [Inject]
        IJSRuntime? JSRuntime { get; set; }

        [Inject]    
        IStringLocalizer<CollectSettingComponent>? _localize { get; set; }

        [Inject]
        IModalService? _modalService { get; set; } = null!;

        [Inject]
        IToastService? _toastService { get; set; } = null!;

        [Inject]
        CollectSettingService? _collectSettingService { get; set; } = null!;

        /// <summary>
        /// Set by any field change and cleared only by a reload. It only picks the Save button
        /// style and does not gate saving.
        /// </summary>
        bool _isSettingUpdated = false;
        List<string> _currentCollectSettingErrors  = new List<string>();
        /// <summary>
        /// Stays null until the first load finishes. Validation dereferences it with `!`, so it
        /// must only run after loading.
        /// </summary>
        CollectSettingDTO? _currentCollectSetting = null; 

        #region Fragment parameters 

        [Parameter]
        public EventCallback<CollectSettingDTO> SaveCollectSettingChanges { get; set; }

        #endregion

        #region Events 

        protected override async Task OnInitializedAsync()
        {
            await RefreshCollectSettings();
        }

        #region Command

        private async Task RefreshCollectSettings()
        {
            var collectSettings = await _collectSettingService!.GetCurrentItemAsync();
            // The form binds to this new object built from the service result, so edits land here
            // and not in the service result.
            _currentCollectSetting = new CollectSettingDTO(collectSettings);
            _isSettingUpdated = false;
            StateHasChanged();
        }

        bool IsCurrentCollectModelValid()
        {
            _currentCollectSettingErrors.Clear();
            // Compares in seconds because the inactivity timeout is in minutes. For example, 2
            // minutes becomes 120, which fails against an unreachability timeout of 150 s but
            // passes at 120, since only strictly-less is rejected.
            if (_currentCollectSetting!.ProductInactivityTimeout_M*60 < _currentCollectSetting!.ProductUnreachabilityTimeout_S)
            {
                _currentCollectSettingErrors.Add(_localize!["The inactivity timeout must be greater than the unreachability timeout"]);
            }
            // Equal intervals pass. A transfer interval of 10 s with a collection interval of 15 s
            // adds an error.
            if (_currentCollectSetting!.ProductStatusTransferInterval_S < _currentCollectSetting!.ProductStatusCollectionInterval_S)
            {
                _currentCollectSettingErrors.Add(_localize!["The statistics transfer interval must be greater than the collection interval"]);
            }
            // Errors were cleared at the top of this method, so this list holds only the current
            // findings; the rerender makes them appear.
            if(_currentCollectSettingErrors.Any())
            {
                StateHasChanged();
                return false;
            }
            return true;
        }

        async Task OnSaveChangesClicked()
        {
            if (IsCurrentCollectModelValid())
            {
                UpdateOperationResponseDTO? updateResponse = await _collectSettingService!.UpdateItemAPI(_currentCollectSetting);
                // A null response is reported as no server answer. A successful update shows no
                // toast and leaves `_isSettingUpdated` unchanged.
                if (updateResponse is not null)
                {
                    if (!updateResponse.IsUpdated)
                    {
                        _toastService!.ShowError(_localize!["An error has occured, error : " + updateResponse.ErrorMessage]);
                    }
                }
                else
                {
                    _toastService!.ShowError(_localize!["No response from server"]);
                }
            }
        }

        async Task OnResetClicked()
        {
            ModalParameters parameters = new ModalParameters();
            parameters.Add(nameof(ConfirmationComponent.Text), _localize!["Do you really want to reset the collect settings ?"].Value);
            var res = await _modalService!.Show<ConfirmationComponent>(_localize!["Reset collect settings"], parameters).Result;
            // Goes ahead only if the modal was not cancelled and its data reads `"OKResult"`; any
            // other result does nothing.
            if (res != null && !res.Cancelled)
            {
                if (res.Data?.ToString() == "OKResult")
                {
                    // The form values are not reloaded here after a reset.
                    ResetOperationResponseDTO? resetResponse = await _collectSettingService!.ResetItemAPI();
                    if (resetResponse is not null)
                    {
                        if (resetResponse.IsReset)
                        {
                            _toastService!.ShowSuccess(_localize!["The collect settings have been reset successfully."]);
                        }
                        else
                        {
                            _toastService!.ShowError(_localize!["An error has occured, error : " + resetResponse.ErrorMessage]);
                        }
                    }
                    else
                    {
                        _toastService!.ShowError(_localize!["No response from server"]);
                    }
                }
            }
        }
        #endregion

        void OnSettingChanged(ChangeEventArgs args)
        {
            _isSettingUpdated = true;
            StateHasChanged();
        }
        #endregion

        /// <summary>
        /// As an async void method, exceptions from the reload are not returned to the caller that
        /// raised the signal.
        /// </summary>
        public async void Handle(CollectSettingUpdatedWebAssemblySignal obj)
        {
            await RefreshCollectSettings();
            StateHasChanged();
        }
    }
}
