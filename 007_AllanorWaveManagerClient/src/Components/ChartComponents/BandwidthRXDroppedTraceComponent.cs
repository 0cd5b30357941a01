/*
 * Charts dropped received packets for the involved items chosen by
 * BandwidthBaseProcessedTraceComponent. LoadRecordSerieVMsAsync turns each item request into one
 * filter carrying the item id, item type and UTC date range. It sends all the filters together in
 * a single GetMultipleFilteredRXDroppedRecords call and wraps every returned series in a
 * BandwidthPacketsRecordSerieVM.
 */
using Allanor.WaveManager.Client.Components.ChartComponents.ViewModels;
using Allanor.WaveManager.Client.Services.HttpServices.RecordServices;
using Allanor.WaveManager.Shared.DTO.Records;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Allanor.WaveManager.Client.Components.ChartComponents;

public class BandwidthRXDroppedTraceComponent : BandwidthBaseProcessedTraceComponent
{
	#region [Services]
	[Inject] private BandwidthRecordService _bandwidthRecordService { get; set; }
	[Inject] private IStringLocalizer<BandwidthRXDroppedTraceComponent> _localize { get; set; }
	#endregion

	#region [Methods]
	protected override string GetChartTitle()
	{
		return _localize["Dropped packets (RX)"];
    }
    protected override string GetTraceName()
    {
		// A fixed, non-localized identifier for the trace, unlike the localized title above.
		return "BandwidthRXDropped";
    }
	protected override async Task<IEnumerable<IRecordSerieVM>> LoadRecordSerieVMsAsync(List<TraceInvolvedItemRecordRequest> involvedItemRecordRequests)
	{
		var filteredRecordRequestDTO = new FilteredMultipleProductItemRecordRequestDTO()
		{
			FilteredProductItemRecordRequests = involvedItemRecordRequests.Select(request =>
			{
				// One filter per requested item; DateFrom and DateTo are passed on unchanged as
				// the UTC bounds.
				return new FilteredProductItemRecordRequestDTO()
				{
					ProductItemId = request.TraceInvolvedItem.ProductItemId,
					ProductItemType = request.TraceInvolvedItem.ProductItemType,
					FromDateTime_Utc = request.DateFrom,
					ToDateTime_Utc = request.DateTo
				};
			}).ToList()
		};
		var bandwidthRecordSeriesDTO = await _bandwidthRecordService.GetMultipleFilteredRXDroppedRecords(filteredRecordRequestDTO);
		return bandwidthRecordSeriesDTO.Select(bandwidthRecordSerieDTO =>
		{
			// ToList runs the projection at once instead of leaving it deferred for the caller.
			return new BandwidthPacketsRecordSerieVM(bandwidthRecordSerieDTO);
		}).ToList();
	}

	#endregion
}
