/*
 * Charts received traffic speed for the items that BandwidthBaseSpeedTraceComponent selects, using
 * the speed axis settings of that base. LoadRecordSerieVMsAsync maps each item request to a filter
 * carrying the item id, item type and UTC date range. It sends them together in one
 * GetMultipleFilteredRXSpeedRecords call and wraps each series in a BandwidthSpeedRecordSerieVM,
 * not the packet-count model.
 */
using Allanor.WaveManager.Client.Components.ChartComponents.ViewModels;
using Allanor.WaveManager.Client.Services.HttpServices.RecordServices;
using Allanor.WaveManager.Shared.DTO.Records;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Allanor.WaveManager.Client.Components.ChartComponents;

public class BandwidthRXSpeedTraceComponent : BandwidthBaseSpeedTraceComponent
{
	#region [Services]
	[Inject] private BandwidthRecordService _bandwidthRecordService { get; set; }
	[Inject] private IStringLocalizer<BandwidthRXSpeedTraceComponent> _localize { get; set; }
	#endregion

	#region [Methods]
	protected override string GetChartTitle()
	{
		return _localize["Tracing bytes (RX)"];
    }
    protected override string GetTraceName()
    {
		// A constant identifier for the trace, separate from the localized title.
		return "BandwidthRXSpeed";
    }
	protected override async Task<IEnumerable<IRecordSerieVM>> LoadRecordSerieVMsAsync(List<TraceInvolvedItemRecordRequest> involvedItemRecordRequests)
	{
		var filteredRecordRequestDTO = new FilteredMultipleProductItemRecordRequestDTO()
		{
			FilteredProductItemRecordRequests = involvedItemRecordRequests.Select(request =>
			{
				// One filter per requested item, with the request dates used as the UTC bounds.
				return new FilteredProductItemRecordRequestDTO()
				{
					ProductItemId = request.TraceInvolvedItem.ProductItemId,
					ProductItemType = request.TraceInvolvedItem.ProductItemType,
					FromDateTime_Utc = request.DateFrom,
					ToDateTime_Utc = request.DateTo
				};
			}).ToList()
		};
		var bandwidthRecordSeriesDTO = await _bandwidthRecordService.GetMultipleFilteredRXSpeedRecords(filteredRecordRequestDTO);
		return bandwidthRecordSeriesDTO.Select(bandwidthRecordSerieDTO =>
		{
			// ToList forces the conversion before the list is returned.
			return new BandwidthSpeedRecordSerieVM(bandwidthRecordSerieDTO);
		}).ToList();
	}
	#endregion
}
