/*
 * Supplies the shared parts of the bandwidth speed charts: which product items a trace covers, and
 * how its Y axis, tooltip and empty state look. GetTraceInvolvedItemsAsync loads the product's
 * network interfaces, elements and wireless interfaces through the three injected services. It
 * keeps only those items whose Name appears among the network interfaces' associated names. The
 * other overrides return localized texts, JavaScript formatter strings for the chart, and axis
 * bounds and tick count from TraceConstants. Subclasses supply the chart title, the trace name and
 * the record loading.
 */
using Allanor.WaveManager.Client.Components.ChartComponents.ViewModels;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Shared.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Allanor.WaveManager.Client.Components.ChartComponents;

public abstract class BandwidthBaseSpeedTraceComponent : BaseTraceComponent
{
	#region [Services]
	[Inject] private ElementService _elementService { get; set; }
	[Inject] private NetworkInterfaceService _networkInterfaceService { get; set; }
	[Inject] private WirelessInterfaceService _wirelessInterfaceService { get; set; }
    [Inject] private IStringLocalizer<BandwidthRXSpeedTraceComponent> _localize { get; set; }
    #endregion

	#region [Methods]
	protected override async Task<List<TraceInvolvedItem>> GetTraceInvolvedItemsAsync(string productId)
	{
        var involvedItems = new List<TraceInvolvedItem>();

        //get all network interface associated names of the screen's product
        var networkInterfaces = await _networkInterfaceService.GetFilteredProductItemsAPI(productId);
		// Flattens every interface's associated names into one distinct list, which decides
		// inclusion below by exact string match. For example, interfaces listing ["wlan0","eth0"]
		// and ["eth0"] give ["wlan0","eth0"].
		var productNetworkInterfaceAssociatedNames = networkInterfaces.SelectMany(n => n.AssociatedInterfaceNames).Distinct().ToList();

        //treat wifi elements
        var productElements = await _elementService.GetFilteredProductItemsAPI(productId);
		// The list is filled in a fixed order: wireless elements, then Ethernet elements, then
		// wireless interfaces. An element has a single Type, so it can be added by at most one of
		// the two element loops.
		foreach(var productElement in productElements.Where(e => e.Type == EElementType.Wireless))
		{
			//if the current element is associated to a network interface
			if(productNetworkInterfaceAssociatedNames.Contains(productElement.Name))
			{
                involvedItems.Add(new TraceInvolvedItem()
				{
					ProductItemId = productElement.Id,
					ProductItemType = EProductItemType.Element,
                    ProductItemDescription = productElement.Label ?? "",
                });
            }
		}

        //treat lan elements
        foreach(var productElement in productElements.Where(e => e.Type == EElementType.Ethernet))
        {
            //if the current element is associated to a network interface
            if(productNetworkInterfaceAssociatedNames.Contains(productElement.Name))
            {
                // Ethernet elements keep the element's Id but are tagged with ProductItemType
                // NetworkInterface, not Element.
                involvedItems.Add(new TraceInvolvedItem()
                {
                    ProductItemId = productElement.Id,
                    ProductItemType = EProductItemType.NetworkInterface,
                    ProductItemDescription = productElement.Label ?? "",
                });
            }
        }

        //treat wireless interfaces
        var productWirelessInterfaces = await _wirelessInterfaceService.GetFilteredProductItemsAPI(productId);
        foreach(var productWirelessInterface in productWirelessInterfaces)
        {
            //if the current wirelss interface is associated to a network interface
            if (productNetworkInterfaceAssociatedNames.Contains(productWirelessInterface.Name))
            {
                // Finds the Radio element that owns this wireless interface, to prefix the SSID
                // with its label. With no match the prefix falls back to "WiFi", e.g. "WiFi -
                // Office"; with a radio labelled "Radio 1" it reads "Radio 1 - Office".
                var wifiElt = productElements.Where(e => e.Type == EElementType.Radio && e.Id == productWirelessInterface.WirelessElementId).FirstOrDefault();
                involvedItems.Add(new TraceInvolvedItem()
                {
                    ProductItemId = productWirelessInterface.Id,
                    ProductItemType = EProductItemType.WirelessInterface,
                    ProductItemDescription = $"{wifiElt?.Label ?? "WiFi"} - {productWirelessInterface.Ssid}",
                });
            }
        }

        // Returns an empty list when the product has no matching items.
        return involvedItems;
	}
    protected override string GetTraceYAxisTitle()
    {
        return _localize["Kilobytes / s"];
    }
    protected override ApexCharts.YAxisLabels GetTraceYAxisLabels()
    {
        // ApexCharts receives this JavaScript function as text and runs it on each axis label,
        // rounding to two decimals, e.g. 3.14159 shows as 3.14.
        return new ApexCharts.YAxisLabels() { Formatter = "function (value) { return Number(value).toFixed(2);}" };
    }
    protected override string GetTraceTooltipFormatter()
    {
        // Same rounding as the axis labels, plus a unit suffix: 3.14159 shows as "3.14 Kilobytes".
        return "function (value) { return Number(value).toFixed(2) + ' Kilobytes';}";
    }
    protected override string GetNoDataDescription()
    {
        return _localize["Please enable bandwidth statistics"];
    }
    protected override decimal GetDefaultYAxisMinimum()
    {
        // The default axis range and tick count come from the shared TraceConstants values for
        // bandwidth speed.
        return TraceConstants.MINIMUM_BANDWIDTH_SPEED_VALUE;
    }
    protected override decimal GetDefaultYAxisMaximum()
    {
        return TraceConstants.MAXIMUM_BANDWIDTH_SPEED_VALUE;
    }
    protected override int GetTraceTickAmount()
    {
        return TraceConstants.TICK_AMOUNT_BANDWIDTH_SPEED_VALUE;
    }
	#endregion
}
