/*
 * Code-behind for one alarm-setting row, with three actions on the bound AlarmSettingVM. Editing
 * opens an update modal. Deleting asks for confirmation and then calls the alarm setting service.
 * Toggling the enabled switch writes the new status straight to the service. The delete and status
 * actions report their outcome through toasts, and all three share the same AlarmSettingVM
 * parameter instance.
 */
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Shared.DTO.Settings;
using Blazored.Modal;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Client.Components.AlarmSettingComponents
{
    public partial class AlarmSettingLineComponent
    {
        #region Parameters

        /// <summary>
        /// The row's alarm setting: handed to the update modal, its Id used for deletion and its
        /// IsEnabled changed by the status toggle.
        /// </summary>
        [Parameter]
        public ViewModels.AlarmSettingVM AlarmSettingVM { get; set; }

        #endregion Parameters

        #region Services

        [Inject]
        IStringLocalizer<AlarmSettingLineComponent> _localize { get; set; }

        [Inject]
        IModalService _modalService { get; set; }

        [Inject]
        IJSRuntime JSRuntime { get; set; }

        [Inject]
        IToastService _toastService { get; set; }

        [Inject]
        Services.HttpServices.SettingServices.AlarmSettingService _alarmSettingService { get; set; }

        #endregion Services

        #region Handlers
        /// <summary>
        /// Opens AlarmSettingUpdateComponent with this row's AlarmSettingVM under the parameter key
        /// "AlarmSettingVM" and waits until the modal closes.
        /// </summary>
        private async Task onUpdateAlarmSettingClicked()
        {
            string title = _localize["Update the selected alarm setting"];
            ModalParameters parameters = new();
            parameters.Add("AlarmSettingVM", AlarmSettingVM);
            var formModal = _modalService.Show<AlarmSettingUpdateComponent>(title, parameters);
            var result = await formModal.Result;
        }
        /// <summary>
        /// Deletion runs only after the confirmation modal closes without cancelling and returns
        /// the data "OKResult"; any other outcome ends without a call or a toast.
        /// </summary>
        private async void   onDeleteAlarmSettingClicked()
        {
            ModalParameters parameters = new();
            parameters.Add(nameof(ConfirmationComponent.Text), _localize["Do you really want to delete this alarm setting ?"].Value);
            ModalResult result = await _modalService.Show<ConfirmationComponent>(
                _localize["Delete the selected alarm setting"],
                   parameters
                  ).Result;
            if (result != null && !result.Cancelled)
            {
                // The null-conditional makes a null Data compare as null, so a confirmation
                // without data never deletes.
                if (result.Data?.ToString() == "OKResult")
                {
                    // Deletes by the row's Id, so AlarmSettingVM must be set before this handler
                    // runs.
                    var deleteResponse = await _alarmSettingService.DeleteItemAPI(AlarmSettingVM.Id);

                    // A null response is reported as no server response; otherwise IsDeleted picks
                    // a success toast or an error toast carrying the server's ErrorMessage.
                    if (deleteResponse != null)
                    {
                        if (deleteResponse.IsDeleted)
                        {
                            _toastService.ShowSuccess(_localize["The selected alarm setting has been successfully deleted."]);

                        }
                        else
                        {
                            _toastService.ShowError(_localize[$"An error has occured, error : {deleteResponse.ErrorMessage}"]);
                        }
                    }
                    else
                    {
                        _toastService.ShowError(_localize[$"No response from server"]);
                    }
                }
            }
        }

        /// <summary>
        /// Handles the enabled switch; eventArgs.Value is cast to bool, so the event must carry a
        /// boolean.
        /// </summary>
        private async void onAlarmSettingStatusChange(ChangeEventArgs eventArgs)
        {
            // Set on the view model before the call so the item sent to UpdateItemAPI already
            // holds the new status.
            AlarmSettingVM.IsEnabled = (bool)eventArgs.Value;

            var updateResponse = await _alarmSettingService.UpdateItemAPI(AlarmSettingVM);

            // Same three outcomes as deletion: no response, IsUpdated false with the server's
            // message, or success.
            if (updateResponse != null)
            {
                if (updateResponse.IsUpdated)
                {
                    _toastService.ShowSuccess(_localize["The selected alarm setting status is updated."]);

                }
                else
                {
                    _toastService.ShowError(_localize[$"An error has occured, error : {updateResponse.ErrorMessage}"]);
                }
            }
            else
            {
                _toastService.ShowError(_localize[$"No response from server"]);
            }
        }

        #endregion Handlers
    }
}
