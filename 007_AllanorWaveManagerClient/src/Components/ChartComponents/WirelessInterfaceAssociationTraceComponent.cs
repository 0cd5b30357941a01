/*
 * Charts the number of associated clients over time for each access-point wireless interface of a
 * product, supplying BaseTraceComponent's hooks through overrides. GetTraceInvolvedItemsAsync
 * selects those interfaces and labels each one from its wireless element. LoadRecordSerieVMsAsync
 * fetches association records for all of them in a single request and wraps each returned series
 * in WirelessInterfaceAssociationRecordSerieVM. Below the chart, GetDetailedDataPresentation shows
 * a grid of associated clients for the same interfaces once the charts are initiated.
 */
using Allanor.WaveManager.Client.Components.ChartComponents.ViewModels;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Client.Services.HttpServices.RecordServices;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.DTO.Records;
using Allanor.WaveManager.Shared.Enums;
using ApexCharts;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Allanor.WaveManager.Client.Components.ChartComponents;

public class WirelessInterfaceAssociationTraceComponent : BaseTraceComponent {
	[Inject]
	private ElementService _elementService { get; set; } = default!;

	[Inject]
	private WirelessInterfaceService _wirelessInterfaceService { get; set; } = default!;

	[Inject]
	private WirelessInterfaceRecordService _wirelessInterfaceRecordService { get; set; } = default!;

	[Inject]
	private IStringLocalizer<WirelessInterfaceAssociationTraceComponent> _localize { get; set; } = default!;

	protected override string GetChartTitle() {
		return _localize["Associations"];
	}

	protected override string GetTraceName() {
		return "WirelessInterfaceAssociation";
	}

	protected override async Task<List<TraceInvolvedItem>> GetTraceInvolvedItemsAsync(string productId) {
		var involvedItems = new List<TraceInvolvedItem>();

		var productWirelessInterfaces = await _wirelessInterfaceService.GetFilteredProductItemsAPI(productId);

		var productApWirelessInterfaces = productWirelessInterfaces.Where(wi => wi.Role == EWirelessRole.AccessPoint);

		// Elements are fetched once and searched for each interface, instead of being requested
		// inside the loop.
		var productElements = await _elementService.GetFilteredProductItemsAPI(productId);

		foreach (var productWirelessInterface in productApWirelessInterfaces) {

			// Only a Wireless element whose Id equals the interface's WirelessElementId matches.
			// With no match, the label falls back to "WiFi", e.g. "WiFi - Guest" for an SSID of
			// Guest.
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
	/// Each request carries its own item id, type and date window, so items may cover different
	/// ranges. The combined DTO goes out as one API call, and every returned series becomes one
	/// view model.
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

		var wirelessInterfaceAssociationRecordSeries = await _wirelessInterfaceRecordService.GetFilteredMultipleAssociationRecordsAPI(requestRecords);

		return wirelessInterfaceAssociationRecordSeries.Select(wirelessInterfaceRecordSerieDTO => {
			return new WirelessInterfaceAssociationRecordSerieVM(wirelessInterfaceRecordSerieDTO);
		}).ToList();
	}

	protected override string GetTraceYAxisTitle() {
		return _localize["clients"];
	}

	protected override string GetTraceTooltipFormatter() {
		// The formatter is JavaScript text run by the chart library in the browser. toLocaleString
		// follows the browser locale, so 1234 may show as "1,234 client(s)".
		return "function (value) { return Number(value).toLocaleString() + ' client(s)';}";
	}

	protected override string GetNoDataDescription() {
		return _localize["Please enable wireless statistics"];
	}

	protected override decimal GetDefaultYAxisMinimum() {
		return TraceConstants.MINIMUM_ASSOCIATED_CLIENTS_VALUE;
	}

	protected override decimal GetDefaultYAxisMaximum() {
		return TraceConstants.MAXIMUM_ASSOCIATED_CLIENTS_VALUE;
	}

	protected override int GetTraceTickAmount() {
		return TraceConstants.TICK_AMOUNT_ASSOCIATED_CLIENTS_VALUE;
	}

	/// <summary>
	/// Before the charts are initiated, a spinner stands in. Afterwards, the grid receives the ids
	/// of the current involved items, so it lists clients of exactly the charted interfaces.
	/// </summary>
	protected override RenderFragment GetDetailedDataPresentation() {

		if (AreTraceChartsIntiated()) {
			return builder => {

				builder.OpenElement(0, "p");
				builder.CloseComponent();
				builder.OpenComponent<WiFiViewComponents.AssociatedClientGridComponent>(1);
				builder.AddAttribute(2, "WirelessInterfaceIds", GetCurrentTraceInvolvedItemsAsync().Select(involvedItem => involvedItem.ProductItemId).ToArray());
				builder.AddAttribute(3, "CssClass", "col-12 px-0 mb-3");
				builder.CloseComponent();
				builder.OpenElement(4, "p");
				builder.CloseComponent();
			};
		}
		else {
			return builder => {
				builder.OpenComponent(1, typeof(SharedComponents.SpinnerComponent));
				builder.CloseComponent();
			};
		}
	}

	protected override Stroke GetTraceStroke() {
		// Straight segments join consecutive counts directly, with no curve fitted between them.
		return new Stroke { Curve = Curve.Straight };
	}
}
