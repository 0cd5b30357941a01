/*
 * Row-level actions for one firmware: export, edit information and delete, each driven by the
 * bound FirmwareVM. Export asks the server for a presigned URL and hands it to a browser
 * JavaScript function. Edit opens a modal, and delete asks for confirmation in a modal before
 * calling the API. Failures are reported as localized toasts.
 */
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Allanor.WaveManager.Client.Components.FirmwareComponents.ViewModels;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Blazored.Modal.Services;
using Blazored.Modal;
using Allanor.WaveManager.Client.Services.HttpServices.FirmwareServices;
using Microsoft.JSInterop;
using Allanor.WaveManager.Shared.Extensions;

namespace Allanor.WaveManager.Client.Components.FirmwareComponents
{
    public partial class FirmwareLineComponent : ComponentBase
    {
        [Parameter] public FirmwareVM FirmwareVM { get; set; } = default!;

        [Inject] private IStringLocalizer<FirmwareLineComponent> _localize { get; set; } = default!;
        [Inject] private FirmwareService _firmwareService { get; set; } = default!;
        [Inject] private IModalService _modalService { get; set; } = default!;
        [Inject] private IToastService _toastService { get; set; } = default!;
        [Inject] private IJSRuntime _jsRuntime { get; set; } = default!;
        [Inject] private IJSRuntime JSRuntime { get; set; } = default!;

        /// <summary>
        /// async void event handler. A null response means the server was not reached, while
        /// IsAvailable false carries the server's error message.
        /// </summary>
        private async void OnExportClicked()
        {
            var export = await _firmwareService.ExportFirmwareAPI(FirmwareVM.Id);
            if (export != null)
            {
                if (export.IsAvailable)
                {
                    // SaveFileUsingPresignedURL must exist in the page's JavaScript, and the
                    // download itself is left to that script.
                    await _jsRuntime.InvokeVoidAsync("SaveFileUsingPresignedURL", export.PresignedUrl);
                }
                else
                {
                    _toastService.ShowError(_localize["Cannot export the firmware file, error : " + export.ErrorMessage]);
                }
            }
            else
            {
                _toastService.ShowError(_localize["Cannot export the firmware file, the server is unreachable"]);
            }
        }

        private async void OnUpdateInformationClicked()
        {
            string title = _localize["Update firmware information"];
            ModalParameters parameters = new ModalParameters();
            parameters.Add(nameof(FirmwareVM), FirmwareVM);
            var refreshDataModal = _modalService.Show<FirmwareInformationUpdateComponent>(title, parameters);
            // The modal result is awaited but not used, and nothing in this method reacts to the
            // outcome of the edit.
            var data = await refreshDataModal.Result;
        }

        private async void OnDeleteClicked()
        {
            ModalParameters parameters = new ModalParameters();
            parameters.Add(nameof(ConfirmationComponent.Text), _localize["Do you really want to delete this firmware ?"].Value);
            var modal = _modalService.Show<ConfirmationComponent>(_localize["Delete firmware"], parameters);
            var deleteMaster = await modal.Result;
            // Deletion needs a modal result that is not cancelled and whose Data has the exact
            // string form "OKResult". Anything else ends silently.
            if (deleteMaster != null && !deleteMaster.Cancelled)
            {
                if (deleteMaster.Data?.ToString() == "OKResult")
                {
                    var response = await _firmwareService.DeleteItemAPI(FirmwareVM.Id);
                    if (response != null)
                    {
                        // IsDeleted false is reported as an error with the server's message. The
                        // row is neither removed nor refreshed by this method.
                        if (response.IsDeleted)
                        {
                            _toastService.ShowSuccess(_localize["The firmware has been deleted successfully"]);
                        }
                        else
                        {
                            _toastService.ShowError(_localize["An error has occured, error " + response.ErrorMessage]);
                        }
                    }
                    else
                    {
                        _toastService.ShowError(_localize["No response from server"]);
                    }
                }
            }
        }
    }
}
