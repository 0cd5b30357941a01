/*
 * Handles the delete button on one pending-product row. It asks for confirmation in a modal, calls
 * the delete API with the row's serial number, and reports the outcome in a toast.
 */
using Allanor.WaveManager.Client.Components.PendingProductComponents.ViewModels;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Blazored.Modal;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Components.PendingProductComponents
{
    public partial class PendingProductLineComponent : ComponentBase
    {
        [Parameter]
        public PendingProductVM PendingProductVM { get; set; }

        [Inject]
        private IStringLocalizer<PendingProductLineComponent> _localize { get; set; }

        [Inject]
        private PendingProductService _pendingProductService { get; set; }

        [Inject]
        private IModalService _modalService { get; set; }

        [Inject]
        private IToastService _toastService { get; set; }

        /// <summary>
        /// The method is async void, so it awaits the modal, then the API call, then shows a toast.
        /// Nothing is returned to the caller.
        /// </summary>
        private async void OnDeleteClicked()
        {
            ModalParameters modalParameters = new ModalParameters();
            modalParameters.Add("Text", _localize["Do you really want to delete this pending product ?"].Value);

            var result = await _modalService.Show<ConfirmationComponent>(_localize["Delete pending product"], modalParameters).Result;

            // A null result or a cancelled modal ends the method without any call to the server.
            if (result != null && !result.Cancelled)
            {
                // Only the data value "OKResult" from the confirmation component starts the
                // deletion. Any other value does nothing.
                if (result.Data?.ToString() == "OKResult")
                {
                    // The serial number shown in the row is the id of the pending product.
                    var confirmationDelete = await _pendingProductService.DeleteItemAPI(PendingProductVM.SerialNumber);
                    // A null reply is treated as no response from the server. A reply that is not
                    // null is then checked through its IsDeleted flag.
                    if (confirmationDelete != null)
                    {
                        if (confirmationDelete.IsDeleted)
                        {
                            _toastService.ShowSuccess(_localize["The pending product has been deleted successfully"]);
                        }
                        else
                        {
                            // The server's error message is joined to the text before the
                            // localizer lookup, so the whole string is used as the key.
                            _toastService.ShowError(_localize["An error has occured, error " + confirmationDelete.ErrorMessage]);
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
