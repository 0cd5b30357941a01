/*
 * Sends a LED tracking request for the products passed into a modal dialog. The user picks
 * activate or deactivate and a duration. One request carrying all the product ids goes to the
 * product service. Each per-product outcome in the reply becomes its own success or error toast,
 * and a missing reply becomes a single general error toast. The dialog closes afterwards in either
 * case.
 */
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.DTO.Tools;
using Allanor.WaveManager.Shared.Enums;
using Blazored.Modal;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Client.Components.LedTrackingComponents
{
    public partial class LedTrackingComponent : ComponentBase
    {
        [CascadingParameter] public BlazoredModalInstance _blazoredModalInstance { get; set; }
        [Parameter] public ProductDTO[] Products { get; set; }
        [Inject] IStringLocalizer<LedTrackingComponent> _localize { get; set; }
        [Inject] IToastService _toastService { get; set; }
        [Inject] ProductService _productService { get; set; }

        /// <summary>
        /// Starts as Activate with a duration of 1, set in OnInitialized.
        /// </summary>
        private ELedTrackingAction _ledTrackingAction;
        /// <summary>
        /// Duration values offered to choose from; 1 is the default.
        /// </summary>
        private int[] _ledTrackingDurations = { 1, 2, 5, 10 };
        private int _ledTrackingDuration;

        protected override void OnInitialized()
        {
            _ledTrackingAction = ELedTrackingAction.Activate;
            _ledTrackingDuration = 1;
            base.OnInitialized();
        }

        private void OnActionChanged(ChangeEventArgs args)
        {
            // The selected value goes through Convert.ToInt32, so a non-numeric string throws and
            // a null value becomes 0.
            _ledTrackingAction = (ELedTrackingAction)Convert.ToInt32(args.Value);
            if (_ledTrackingAction == ELedTrackingAction.Desactivate)
            {
                // Choosing Desactivate forces the duration to 0, and nothing here restores it when
                // Activate is chosen again.
                _ledTrackingDuration = 0;
            }
            StateHasChanged();
        }

        private async Task OnSendLedTrackingClicked()
        {
            var response = await _productService.SendMultipleLedTrackingRequestsAPI(new LedTrackingRequestDTO()
            {
                ProductIds = Products.Select(p => p.Id).ToArray(),
                IsActive = _ledTrackingAction == ELedTrackingAction.Activate,
                Duration = _ledTrackingDuration
            });

            if (response != null)
            {
                // Each entry is one product's outcome, so three products can give three separate
                // toasts, each a success or an error on its own.
                response.UpdateOperationResponses.ToList().ForEach(response =>
                {
                    if (response.IsUpdated)
                        _toastService.ShowSuccess(_localize["Led tracking request sent to the product having the Id " + response.ItemId]);
                    else
                        _toastService.ShowError(_localize["Cannot send the led tracking request to the product having the Id " + response.ItemId + ", error " + response.ErrorMessage],_localize["Led tracking error"]);
                });
            }
            else
            {
                _toastService.ShowError(_localize["No response from server"],_localize["An error was occured"]);
            }
            // Closing happens whether the reply was missing, all successes or partly errors.
            await _blazoredModalInstance.CloseAsync();
        }
    }
}
