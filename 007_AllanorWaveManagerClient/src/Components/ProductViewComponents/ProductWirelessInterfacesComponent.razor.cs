/*
 * Shows the wireless interfaces of one element and lets the user change each interface's chart
 * color. The list is loaded whenever parameters are set and again on every product status signal:
 * the product's interfaces are fetched by ProductId, narrowed to those belonging to this element,
 * wrapped in view models and rendered. A color change is sent per interface, and the outcome is
 * shown as a localized toast.
 */
using Allanor.WaveManager.Client.Components.ProductViewComponents.ViewModels;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Client.Components.ProductViewComponents
{
    public partial class ProductWirelessInterfacesComponent : WMComponentBase, IListener<ProductStatusUpdatedWebAssemblySignal>
    {
        List<WirelessInterfaceVM> _wirelessInterfaceVMs;
        [Inject] private IJSRuntime JSRuntime { get; set; }
        [Parameter]
        public ElementVM ElementVM { get; set; }
        [Inject] private IStringLocalizer<ProductWirelessInterfacesComponent> _localize { get; set; }
        [Inject] private WirelessInterfaceService _wirelessInterfaceService { get; set; }
        [Inject] private IToastService _tastService { get; set; }

        protected override async Task OnParametersSetAsync()
        {
            await RefreshWirelessInterfaceAsync();
        }

        async Task RefreshWirelessInterfaceAsync()
        {
            // The API returns interfaces for the whole product, so only those whose
            // WirelessElementId equals this element's Id are kept.
            var wirelessInterfacesResponse = (await _wirelessInterfaceService.GetFilteredProductItemsAPI(ElementVM.ProductId)).Where(wi => wi.WirelessElementId == ElementVM.Id).ToList();
            _wirelessInterfaceVMs = wirelessInterfacesResponse.Select(f => new WirelessInterfaceVM(f)).ToList();
            // Handle calls this outside Blazor's lifecycle and UI events, so the explicit
            // re-render is what makes signal-driven refreshes appear.
            StateHasChanged();
        }

        protected async Task OnWirelessInterfaceColorClicked(ChangeEventArgs args, WirelessInterfaceVM wirelessInterfaceVM)
        {
            // The change event's Value carries the color picked in the input, passed on as a
            // string.
            var color = args.Value.ToString();
            var response = await _wirelessInterfaceService.UpdateWirelessInterfaceColorAPI(wirelessInterfaceVM.Id, color);
            if (response is not null)
            {
                if (response.IsUpdated)
                {
                    _tastService.ShowSuccess(_localize["Chart color updated successfully"]);
                }
                else
                {
                    // The server's error text is used as the localizer key, so an untranslated
                    // message is shown as sent.
                    _tastService.ShowError(_localize[response.ErrorMessage]);
                }
            }
            else
            {
                _tastService.ShowError(_localize["No response from server"]);
            }
        }

        /// <summary>
        /// The signal's content is not inspected, so any product status update triggers a full
        /// refetch for this element.
        /// </summary>
        public async void Handle(ProductStatusUpdatedWebAssemblySignal obj)
        {
            await RefreshWirelessInterfaceAsync();
        }
    }
}
