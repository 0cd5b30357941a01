/*
 * Charts received signal strength over time for each client-role wireless interface of a product,
 * through BaseTraceComponent overrides. Involved items are built the same way as for associations
 * but filtered to clients. Records come from one batched RSSI request, and each series is wrapped
 * in WirelessInterfaceRssiRecordSerieVM. The y-axis labels and the tooltip both show values at or
 * below ChartTools.NOT_CONNECTED_THRESHOLD_RSSI_VALUE as "Not Connected". The trace also declares
 * an advanced presentation captioned "AP details".
 */
using Allanor.WaveManager.Client.Components.ChartComponents.ViewModels;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Client.Services.HttpServices.RecordServices;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.DTO.Records;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Tools;
using ApexCharts;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Allanor.WaveManager.Client.Components.ChartComponents;

public class WirelessInterfaceRssiTraceComponent : BaseTraceComponent {
	[Inject]
	private ElementService _elementService { get; set; } = default!;

	[Inject]
	private WirelessInterfaceService _wirelessInterfaceService { get; set; } = default!;

	[Inject]
	private WirelessInterfaceRecordService _wirelessInterfaceRecordService { get; set; } = default!;

	[Inject]
	private IStringLocalizer<WirelessInterfaceRssiTraceComponent> _localize { get; set; } = default!;

	protected override string GetChartTitle() {
		return _localize["Received Signal Strength Indication (RSSI)"];
	}

	protected override string GetTraceName() {
		return "WirelessInterfaceRssi";
	}

	/// <summary>
	/// Only client (station) interfaces are charted here, since RSSI is measured on the receiving side.
	/// </summary>
	protected override async Task<List<TraceInvolvedItem>> GetTraceInvolvedItemsAsync(string productId) {
		var involvedItems = new List<TraceInvolvedItem>();

		var productWirelessInterfaces = await _wirelessInterfaceService.GetFilteredProductItemsAPI(productId);

		var productClientWirelessInterfaces = productWirelessInterfaces.Where(wi => wi.Role == EWirelessRole.Client);

		var productElements = await _elementService.GetFilteredProductItemsAPI(productId);

		foreach (var productWirelessInterface in productClientWirelessInterfaces) {

			// An interface with no matching Wireless element is labelled "WiFi - " followed by its
			// SSID.
			var productElement = productElements.Where(e => e.Type == EElementType.Wireless && e.Id == productWirelessInterface.WirelessElementId).FirstOrDefault();

			involvedItems.Add(
				new() {
					ProductItemId = productWirelessInterface.Id,
					ProductItemType = EProductItemType.WirelessInterface,
					ProductItemDescription = $"{productElement?.Label ?? "WiFi"} - {productWirelessInterface.Ssid}"
				}
			);
		}

		return involvedItems;
	}

	/// <summary>
	/// Builds one FilteredProductItemRecordRequestDTO per involved item, each with its own date
	/// window, and sends them all in a single RSSI call. Every returned series becomes one view
	/// model.
	/// </summary>
	protected override async Task<IEnumerable<IRecordSerieVM>> LoadRecordSerieVMsAsync(List<TraceInvolvedItemRecordRequest> involvedItemRecordRequests) {

		var requestRecords = new FilteredMultipleProductItemRecordRequestDTO {
			FilteredProductItemRecordRequests = involvedItemRecordRequests.Select(request => {
				return new FilteredProductItemRecordRequestDTO {
					ProductItemId = (request.TraceInvolvedItem).ProductItemId,
					ProductItemType = (request.TraceInvolvedItem).ProductItemType,
					FromDateTime_Utc = request.DateFrom,
					ToDateTime_Utc = request.DateTo
				};
			}).ToList()
		};

		var wirelessInterfaceRssiRecordSeries = await _wirelessInterfaceRecordService.GetFilteredMultipleRssiRecordsAPI(requestRecords);

		return wirelessInterfaceRssiRecordSeries.Select(wirelessInterfaceRecordSerieDTO => {
			return new WirelessInterfaceRssiRecordSerieVM(wirelessInterfaceRecordSerieDTO);
		}).ToList();
	}

	protected override string GetTraceYAxisTitle() {
		return _localize["dBm"];
	}

	protected override YAxisLabels GetTraceYAxisLabels() {
		// Doubled braces in the interpolated strings emit literal JavaScript braces, and the
		// threshold is written into the script when the string is built. A value at or below the
		// threshold prints "Not Connected"; any other value prints with two decimals, e.g. -67.456
		// becomes "-67.46".
		var funcContent =
			$"function (value) {{" +
				$" return " +
				$" ( value <= {ChartTools.NOT_CONNECTED_THRESHOLD_RSSI_VALUE} ?" +
				$" 'Not Connected' :" +
				$" Number(value).toFixed(2)" +
				$" ) ;" +
			$"}}";

		// Labels are shifted by OffsetX and drawn bold, black and 12px, overriding whatever label
		// style the base trace would apply.
		return new() {
			Formatter = funcContent,
			OffsetX = 5.3,
			Style =
				new AxisLabelStyle {
					Colors = new ApexCharts.Color(new[] { "#000000" }),
					FontSize = "12px",
					FontWeight = "bold"
				}
		};
	}

	protected override string GetTraceTooltipFormatter() {
		// Keep this script identical to the y-axis label formatter so that tooltips and axis
		// labels agree on where "Not Connected" begins.
		return
			$"function (value) {{" +
				$" return " +
				$" ( value <= {ChartTools.NOT_CONNECTED_THRESHOLD_RSSI_VALUE} ?" +
				$" 'Not Connected' :" +
				$" Number(value).toFixed(2)" +
				$" ) ;" +
			$"}}";
	}

	/// <summary>
	/// Supplies the caption for the advanced presentation, which DoesTraceHaveAdvancedPresentation
	/// switches on for this trace.
	/// </summary>
	protected override string GetAdvancedDescription() {
		return _localize["AP details"];
	}

	protected override bool DoesTraceHaveAdvancedPresentation() {
		return true;
	}

	protected override string GetNoDataDescription() {
		return _localize["Please enable wireless statistics"];
	}

	protected override decimal GetDefaultYAxisMinimum() {
		return TraceConstants.MINIMUM_RSSI_VALUE;
	}

	protected override decimal GetDefaultYAxisMaximum() {
		return TraceConstants.MAXIMUM_RSSI_VALUE;
	}

	protected override int GetTraceTickAmount() {
		return TraceConstants.TICK_AMOUNT_RSSI_VALUE;
	}
}
