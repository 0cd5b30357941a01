/*
 * Serves as the base for per-product traces of processed bandwidth. It chooses which product items
 * the trace covers and sets the chart's packet-rate axis, labels and empty-data text.
 * GetTraceInvolvedItemsAsync loads the product's network interfaces, elements and wireless
 * interfaces through three injected services. It keeps only items whose name appears among the
 * network interfaces' associated interface names. The other overrides return fixed values or
 * localized strings that the base trace component reads when it builds the chart.
 */
using Allanor.WaveManager.Client.Extensions;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.Enums;
using ApexCharts;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Client.Components.ChartComponents
{
    /// <summary>
    /// BandwidthBaseProcessedTraceComponent class
    /// <para>This component contains properties and methods to be used by other components that display a product bandwidth processed trace.</para>
    /// </summary>
    public abstract class BandwidthBaseProcessedTraceComponent : BaseTraceComponent
    {
        [Inject] private ElementService _elementService { get; set; } = default!;

        [Inject] private NetworkInterfaceService _networkInterfaceService { get; set; } = default!;

        [Inject] private WirelessInterfaceService _wirelessInterfaceService { get; set; } = default!;

        [Inject] private IStringLocalizer<BandwidthRXProcessedTraceComponent> _localize { get; set; } = default!;

        /// <summary>
        /// Builds the list in three passes: network interface elements, then physical interface
        /// elements, then wireless interfaces. An item is kept only if its name is among the
        /// associated names. Matching uses List.Contains, so it is exact and case-sensitive, and
        /// the result keeps the order of the passes.
        /// </summary>
        protected override async Task<List<TraceInvolvedItem>> GetTraceInvolvedItemsAsync(string productId)
        {
            // Get involved device item
            List<TraceInvolvedItem> involvedItems = new();

            // Get AP physical Interfaces
            NetworkInterfaceDTO[] productNetworkInterfaces = await _networkInterfaceService.GetFilteredProductItemsAPI(productId);
            // Flattens each interface's associated names into one list without repeats, so
            // interfaces listing [eth0, wlan0] and [eth0] give [eth0, wlan0]. If the product has
            // no network interfaces, this list is empty and no item is returned.
            List<string> productNetworkInterfaceAssociatedNames = productNetworkInterfaces.SelectMany(n => n.AssociatedInterfaceNames).Distinct().ToList();

            // Find Network Interface Elements and add them to involved items
            ElementDTO[] productElements = await _elementService.GetFilteredProductItemsAPI(productId);
            // Elements are matched by Name, but the item stores the element's Id. A null Label
            // becomes an empty description.
            foreach (ElementDTO element in productElements.Where(e => e.Type == EElementType.NetworkInterface))
            {
                if(productNetworkInterfaceAssociatedNames.Contains(element.Name))
                {
                    involvedItems.Add(new TraceInvolvedItem()
                    {
                        ProductItemId = element.Id,
                        ProductItemType = EProductItemType.NetworkInterface,
                        ProductItemDescription = element.Label ?? ""
                    });
                }
            }

            // Find Network Interface Physical Interface Elements and add them to involved items
            foreach (ElementDTO element in productElements.Where(e => e.Type == EElementType.NetworkInterfacePhysicalInterface))
            {
                if (productNetworkInterfaceAssociatedNames.Contains(element.Name))
                {
                    involvedItems.Add(new TraceInvolvedItem()
                    {
                        ProductItemId = element.Id,
                        ProductItemType = EProductItemType.NetworkInterfacePhysicalInterface,
                        ProductItemDescription = element.Label ?? ""
                    });
                }
            }

            // Find WiFi Elements and add them to involved items
            WirelessInterfaceDTO[] productWirelessInterfaces = await _wirelessInterfaceService.GetFilteredProductItemsAPI(productId);
            foreach (WirelessInterfaceDTO productWirelessInterface in productWirelessInterfaces)
            {
                if (productNetworkInterfaceAssociatedNames.Contains(productWirelessInterface.Name))
                {
                    // The interface points to its element through WirelessElementId. If no
                    // Wireless element has that Id, the label falls back to WiFi, so SSID Office
                    // gives "WiFi - Office". Unlike the element passes, the item Id here is the
                    // wireless interface's own Id.
                    ElementDTO? productWirelessElement = productElements.Where(e => e.Type == EElementType.Wireless && e.Id == productWirelessInterface.WirelessElementId).FirstOrDefault();
                    involvedItems.Add(new TraceInvolvedItem()
                    {
                        ProductItemId = productWirelessInterface.Id,
                        ProductItemType = EProductItemType.WirelessInterface,
                        ProductItemDescription = (productWirelessElement?.Label ?? "WiFi") + " - " + productWirelessInterface.Ssid
                    });
                }
            }

            return involvedItems;
        }

        protected override string GetTraceYAxisTitle()
        {
            return _localize["Packets / s"];
        }

        protected override YAxisLabels GetTraceYAxisLabels()
        {
            // The formatter is a JavaScript function passed as text to ApexCharts and run in the
            // browser. It prints each tick with two decimals, so 12.5 is drawn as 12.50.
            return new YAxisLabels()
            {
                Formatter = "function (value) { return Number(value).toFixed(2);}"
            };
        }

        protected override string GetTraceTooltipFormatter()
        {
            // Uses the same two-decimal rounding plus a unit, so a point of 3.4 shows as 3.40
            // Packets.
            return "function (value) { return Number(value).toFixed(2) + ' Packets';}";
        }

        protected override string GetNoDataDescription()
        {
            return _localize["Please enable bandwidth statistics"];
        }

        /// <summary>
        /// The axis bounds and tick count come from shared packet constants, so every trace derived
        /// from this base uses the same default scale.
        /// </summary>
        protected override decimal GetDefaultYAxisMinimum()
        {
            return TraceConstants.MINIMUM_BANDWIDTH_PACKETS_VALUE;
        }

        protected override decimal GetDefaultYAxisMaximum()
        {
            return TraceConstants.MAXIMUM_BANDWIDTH_PACKETS_VALUE;
        }

        protected override int GetTraceTickAmount()
        {
            return TraceConstants.TICK_AMOUNT_BANDWIDTH_PACKETS_VALUE;
        }
    }
}
