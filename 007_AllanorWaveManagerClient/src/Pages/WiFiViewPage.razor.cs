/*
 * Builds a list of trace items with one entry per wireless interface of the current group's
 * products licensed as access points. Each entry is labelled with its wireless element's label and
 * SSID. The list is filled on initialization and rebuilt whenever a product-updated,
 * current-group-changed or group-product-association signal reaches the listener handlers. A
 * rebuild clears the shared list, then fetches the products, their interfaces and the distinct
 * wireless elements in sequence, and finally joins interfaces to elements.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Allanor.WaveManager.Client.Components.ChartComponents;
using Microsoft.Extensions.Configuration;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.Enums;
using Microsoft.JSInterop;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Allanor.WaveManager.Shared.SignalR;

namespace Allanor.WaveManager.Client.Pages
{
    [Route(PAGE_URL)]
    [Authorize]

    public partial class WiFiViewPage : WMComponentBase,
        IListener<ProductUpdatedWebAssemblySignal>,
        IListener<GroupProductAssociationUpdatedWebAssemblySignal>,
                IListener<CurrentGroupChangedWebAssemblySignal>
    {
        #region Constants
        public const string PAGE_URL = "/Inventory/WiFiView";
        #endregion

        #region Injected services
        [Inject]
        private IStringLocalizer<WiFiViewPage> _localize { get; set; }
        [Inject]
        private ProductService _productService { get; set; }
        [Inject]
        private WirelessInterfaceService _wirelessInterfaceService { get; set; }        
        [Inject]
        private WirelessElementService _wirelessElementService { get; set; }
        #endregion

        #region Injected services Js

        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        #endregion

        #region Component Properties        
        #endregion

        #region Private attributes
        /// <summary>
        /// The same list instance is kept across refreshes; it is cleared and refilled in place
        /// rather than replaced.
        /// </summary>
        private List<TraceInvolvedItem> _apTraceInvolvedItems = new List<TraceInvolvedItem>();
        #endregion

        #region Lifecycle methods
        protected override void OnInitialized()
        {
            _signalManager.PublishWebAssemblySignal(new CloseProductDetailRequestedWebAssemblySignal());
        }
        protected override async Task OnInitializedAsync()
        {
            // Passes false because Blazor renders on its own after OnInitializedAsync completes.
            await RefreshAPTraceInvolvedItemsAsync(mustUpdateRender: false);
        }
        #endregion        

        private async Task RefreshAPTraceInvolvedItemsAsync(bool mustUpdateRender = true)
        {
            // Cleared before any await, so during a refresh the list holds only the items added so
            // far.
            _apTraceInvolvedItems.Clear();

            // Keeps only products licensed for the access-point feature that have at least one
            // access-point interface, and drops the rest before any interface fetch.
            var accessPointsProducts = (await _productService.GetCurrentGroupedLicensedProductsAsync(ELicensedFeature.AccessPoint))
                .Where(p => p.AccessPointWirelessInterfacesNumber > 0);
            List<WirelessInterfaceDTO> apWirelessInterfaces = new List<WirelessInterfaceDTO>();

            foreach (var apProduct in accessPointsProducts)
            {
                // Sends one request per product, each awaited in turn.
                var productWirelessInterfaces = await _wirelessInterfaceService.GetFilteredProductItemsAPI(apProduct.Id);
                apWirelessInterfaces.AddRange(productWirelessInterfaces);
            }

            List<WirelessElementDTO> apWirelessElements = new List<WirelessElementDTO>();
            // Distinct element ids avoid fetching the same element once per interface, so three
            // interfaces on two elements cost two requests.
            foreach (var apWirelessElementId in apWirelessInterfaces.Select(wi => wi.WirelessElementId).Distinct())
            {
                var apWirelessElement = await _wirelessElementService.GetProductItemAPI(apWirelessElementId);
                apWirelessElements.Add(apWirelessElement);
            }

            foreach (var apWirelessInterface in apWirelessInterfaces)
            {
                // When no fetched element matches the id, the label falls back to "WiFi", giving
                // for example "WiFi - Guest".
                var apWirelessElement = apWirelessElements.FirstOrDefault(we => we.Id == apWirelessInterface.WirelessElementId);

                _apTraceInvolvedItems.Add(new TraceInvolvedItem()
                {
                    ProductItemId = apWirelessInterface.Id,
                    ProductItemType = EProductItemType.WirelessInterface,
                    ProductItemDescription = $"{apWirelessElement?.Label ?? "WiFi"} - {apWirelessInterface.Ssid}"
                });
            }
            // Signal handlers use the default true so the page re-renders, while initialization
            // passes false.
            if (mustUpdateRender)
                StateHasChanged();
        }

        /// <summary>
        /// As an async void handler, the signal's publisher does not wait for the refresh to
        /// finish.
        /// </summary>
        public async void Handle(ProductUpdatedWebAssemblySignal obj)
        {
            await RefreshAPTraceInvolvedItemsAsync();
        }

        public async void Handle(CurrentGroupChangedWebAssemblySignal obj)
        {
            await RefreshAPTraceInvolvedItemsAsync();
        }

        public async void Handle(GroupProductAssociationUpdatedWebAssemblySignal obj)
        {
            await RefreshAPTraceInvolvedItemsAsync();
        }
    }
}
