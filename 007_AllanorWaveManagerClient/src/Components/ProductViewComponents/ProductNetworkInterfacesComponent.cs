/*
 * Renders a collapsible panel, closed at first, that lists a product's network interfaces in a
 * table when its license level authorizes the network-status feature, and shows a message
 * otherwise. Each time parameters are set, the interfaces are fetched from NetworkInterfaceService
 * by the product's UniqueId and wrapped in NetworkInterfaceVM objects. Clicking a row stores its
 * id in _selectedNetworkId, which colors that row, and publishes a network-selected signal with
 * the row's interface names. A product-element-selected signal clears the selection again.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Extensions.Localization;
using Allanor.WaveManager.Shared.Extensions;
using System.Linq;
using System.Collections.Generic;
using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using System.Threading.Tasks;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Shared.LicensedFeatureManagers;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Client.Components.ProductViewComponents.ViewModels;
using Allanor.WaveManager.Client.Components.SharedComponents;

namespace Allanor.WaveManager.Client.Components.ProductViewComponents
{
    public class ProductNetworkInterfacesComponent : WMComponentBase, IListener<ProductElementSelectedWebAssemblySignal>
    {
        /// <summary>
        /// Product VM for witch we want to display network tab
        /// </summary>
        [Parameter] public ProductVM ProductVM { get; set; } = default!;

        [Inject]
        private IStringLocalizer<ProductNetworkInterfacesComponent> _localize { get; set; } = default!;
        [Inject] 
        private SignalManager _signalManager { get; set; } = default!;
        [Inject]
        private NetworkInterfaceService _networkInterfaceService { get; set; } = default!;
        [Inject]
        private ILicensedFeatureManager _licensedFeatureManager { get; set; } = default!;
        [Inject]
        private IJSRuntime JSRuntime { get; set; } = default!;

        /// <summary>
        /// Networks view model
        /// </summary>
        private List<NetworkInterfaceVM>? _networkInterfaceVMs;

        /// <summary>
        /// The product network id that was selected by the user, null if none
        /// </summary>
        private int? _selectedNetworkId = null;

        /// <summary>
        /// Translation keys of the table headers
        /// </summary>
        private static readonly string[] _headerKeys = { "Network description", "Mode", "IP Address", "Mask", "Status", "MAC Address" };

        protected override async Task OnParametersSetAsync()
        {
            // This runs on every parameter set, so a new ProductVM refetches its networks. When
            // the feature is not authorized, nothing is fetched and _networkInterfaceVMs keeps its
            // previous value, which the table hides behind the license message anyway.
            if (_licensedFeatureManager.IsFeatureAuthorized(ProductVM.LicenseLevel,ELicensedFeature.HANDLE_PRODUCT_NETWORK_STATUSES))
                await RefreshNetworksAsync();
        }

        /// <summary>
        /// Refreshing networks 
        /// </summary>
        /// <returns></returns>
        private async Task RefreshNetworksAsync()
        {
            // The service result is materialized and then mapped one to one. The list is replaced
            // only after the await completes, so a render in between shows the previous list, or
            // nothing before the first fetch.
            var networks = (await _networkInterfaceService.GetFilteredProductItemsAPI(ProductVM.UniqueId)).ToList();
            _networkInterfaceVMs = networks.Select(n => { return new NetworkInterfaceVM(n);}).ToList();
        }

        /// <summary>
        /// Get the background color for a network according to his state
        /// </summary>
        /// <param name="networkInterfaceVM"></param>
        /// <returns></returns>
        private string GetBackGroundColor(NetworkInterfaceVM networkInterfaceVM)
        {
            // Only the row whose Id matches the stored selection gets a color. Every other row
            // gets an empty string, which leaves the style as "background: " with no value.
            if (_selectedNetworkId.HasValue && _selectedNetworkId == networkInterfaceVM.Id)
                return "#ADD8E6"; // Bleu clair
            return "";
        }

        /// <summary>
        /// When an item is selected by user, publish signal, set internal selected network id
        /// </summary>
        /// <param name="networkInterfaceVM"></param>
        private void OnNetworkItemSelected(NetworkInterfaceVM networkInterfaceVM)
        {
            // Update internal state and publish signal
            _selectedNetworkId = networkInterfaceVM.Id;
            // The id is stored before publishing, so the local highlight does not depend on the
            // signal. Listeners receive the id and the interface's associated names.
            _signalManager.PublishWebAssemblySignal(new ProductNetworkSelectedWebAssemblySignal(networkInterfaceVM.Id, networkInterfaceVM.AssociatedInterfaceNames));
        }

        /// <summary>
        /// Signal handling
        /// </summary>
        /// <param name="signal"></param>
        public void Handle(ProductElementSelectedWebAssemblySignal signal)
        {
            // Any non-null signal drops the selection, whatever element it names, and requests a
            // re-render so the highlight disappears.
            if (signal != null)
            {
                this._selectedNetworkId = null;
                StateHasChanged();
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "m-2");
            builder.OpenComponent<CollapseIconComponent>(2);
            builder.AddComponentParameter(3, "BeginOpen", false);
            builder.AddAttribute(4, "Title", (RenderFragment)(title =>
            {
                title.OpenElement(5, "p");
                title.AddAttribute(6, "class", "m-0 prd-detail-title");
                title.AddContent(7, _localize["Network interfaces"].Value);
                title.CloseElement();
            }));
            // The table is passed as a method group, so BuildNetworkTable runs each time the
            // collapse component renders its content.
            builder.AddAttribute(8, "ChildContent", (RenderFragment)BuildNetworkTable);
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Builds the network interfaces table, or a message when the license does not allow it
        /// </summary>
        private void BuildNetworkTable(RenderTreeBuilder builder)
        {
            // The license is checked again at render time, whether or not OnParametersSetAsync
            // fetched anything. Sequence numbers 0 and 1 belong to this message branch and the
            // table starts at 2, so switching between the two is diffed as different content.
            if (!_licensedFeatureManager.IsFeatureAuthorized(ProductVM.LicenseLevel, ELicensedFeature.HANDLE_PRODUCT_NETWORK_STATUSES))
            {
                builder.OpenElement(0, "div");
                builder.AddContent(1, _localize["The product license does not permit displaying this data"].Value);
                builder.CloseElement();
                return;
            }

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "d-flex flex-column");
            builder.OpenElement(4, "table");
            builder.AddAttribute(5, "class", "m-2 table-sm table-hover table-responsive flex-grow-1");
            builder.AddAttribute(6, "style", "font-size:0.8em;width:auto;");

            builder.OpenElement(7, "thead");
            builder.OpenElement(8, "tr");
            // Inside the loops the same sequence numbers repeat for each header, row and cell,
            // because these are produced at run time. Rows are therefore matched by position.
            foreach (var headerKey in _headerKeys)
            {
                builder.OpenElement(9, "th");
                builder.AddContent(10, _localize[headerKey].Value);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(11, "tbody");
            builder.AddAttribute(12, "style", "background-color:#f8f9fa;");
            // _networkInterfaceVMs is null until a fetch completes, and stays null if no fetch
            // ever runs; in that case the body stays empty under the headers.
            if (_networkInterfaceVMs != null)
            {
                foreach (var networkInterface in _networkInterfaceVMs)
                {
                    builder.OpenElement(13, "tr");
                    builder.AddAttribute(14, "class", "pointer");
                    builder.AddAttribute(15, "style", "background: " + GetBackGroundColor(networkInterface));
                    // The lambda captures this iteration's networkInterface, so each row's click
                    // selects its own item.
                    builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnNetworkItemSelected(networkInterface)));
                    // The cell values follow the order of _headerKeys, so changing one list means
                    // changing the other.
                    var cellValues = new object?[]
                    {
                        networkInterface.Label,
                        networkInterface.Mode.GetDescription(),
                        networkInterface.IPAddress,
                        networkInterface.IPMask,
                        networkInterface.State.GetDescription(),
                        networkInterface.MacAddress
                    };
                    foreach (var cellValue in cellValues)
                    {
                        builder.OpenElement(17, "td");
                        builder.AddAttribute(18, "class", "text-nowrap overflow-hidden");
                        builder.AddContent(19, cellValue);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
