/*
 * Loads the wireless scan for one product's wireless element, both named by the route segments,
 * and shows it under two tabs whose CSS classes the click handlers swap. On initialization it
 * first publishes a signal asking any open product detail to close. It then fetches the scan
 * through the product service and sets the data and loading flags. Finally it toasts how many
 * networks came back. Access requires the IsEditor policy.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Shared.DTO.Actions;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.Extensions;
using Microsoft.JSInterop;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Allanor.WaveManager.Shared.SignalR;
using Enums = Allanor.WaveManager.Shared.Enums;
using System.Web;
using Allanor.WaveManager.Client.Components.ChartComponents;
using Allanor.WaveManager.Client.Components.WiFiScanComponents;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Blazored.Toast.Services;

namespace Allanor.WaveManager.Client.Pages
{
    [Authorize(Policy = "IsEditor")]
    [Route("/WiFiScan/{ProductId}/{WirelessElementName}")]
    public partial class WiFiScanPage : WMComponentBase
    {

        #region Constants

        #endregion

        #region Injected services
        [Inject]
        private IStringLocalizer<WiFiScanPage> _localize { get; set; }
        [Inject]
        public ProductService _productService { get; set; }
        [Inject]
        public WirelessElementService _wirelessElementService { get; set; }
        [Inject]
        public IToastService _toastService { get; set; }
        #endregion

        #region Injected services Js

        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        #endregion

        #region Component Properties

        #endregion

        #region Private attributes

        private List<WiFiScanItemDTO> _wifiScanDTOs;
        /// <summary>
        /// Exactly one of the two tab class fields holds "show active" at a time, and the first tab
        /// is active at load.
        /// </summary>
        private string _24GTabCssClass = "show active";
        private string _5GTabCssClass = "";
        /// <summary>
        /// Set once the fetch returns, and true whenever the result's list is non-null, even when
        /// it is empty.
        /// </summary>
        private bool _hasDataToDisplay = false; // flag to indicate if we have data to display
        /// <summary>
        /// Cleared only after the fetch completes, whether or not data came back.
        /// </summary>
        private bool _isLoading = true;

        #endregion
        /// <summary>
        ///     Interfacing with parameters
        /// </summary>
        [Parameter]
        public string ProductId { get; set; }
        [Parameter]
        public string WirelessElementName { get; set; }
        #region Lifecycle methods

        protected override void OnInitialized()
        {
            // Runs synchronously, before the async fetch starts.
            _signalManager.PublishWebAssemblySignal(new CloseProductDetailRequestedWebAssemblySignal());
            base.OnInitialized();

        }

        protected override async Task OnInitializedAsync()
        {
            // The route values are passed as they are, and the interface name is taken from the
            // WirelessElementName segment.
            var getWiFiScanDataResultDTO = await _productService.GetWiFiScanDataAPI(new GetWiFiScanDataRequestDTO()
            {
                ProductId = ProductId,
                WirelessInterfaceName = WirelessElementName,
            });

            _wifiScanDTOs = getWiFiScanDataResultDTO.Data;

            if (_wifiScanDTOs == null)
            {
                _hasDataToDisplay = false;
            }
            else
            {
                _hasDataToDisplay = true;
            }
            _isLoading = false;
            // The null-conditional count reports 0 when no list came back, so a null Data shows
            // "Networks found : 0".
            _toastService.ShowInfo($"Networks found : {_wifiScanDTOs?.Count() ?? 0}");

            StateHasChanged();
        }
        public void On24GTabClicked()
        {
            // Activating one tab clears the other tab's class, so only a single pane is marked
            // active.
            _24GTabCssClass = "show active";
            _5GTabCssClass = "";
            StateHasChanged();
        }

        public void On5GTabClicked()
        {
            _24GTabCssClass = "";
            _5GTabCssClass = "show active";
            StateHasChanged();
        }


        #endregion
    }
}
