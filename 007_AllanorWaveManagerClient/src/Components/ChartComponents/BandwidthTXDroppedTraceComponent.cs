/*
 * Charts dropped transmitted packets for the involved items chosen by
 * BandwidthBaseProcessedTraceComponent. LoadRecordSerieVMsAsync converts each item request into a
 * filter with the item id, item type and UTC date range. It submits every filter in a single
 * GetMultipleFilteredTXDroppedRecords call and wraps each returned series as a
 * BandwidthPacketsRecordSerieVM. It mirrors the RX dropped chart except for the service call and
 * the texts.
 */
using Allanor.WaveManager.Client.Components.ChartComponents.ViewModels;
using Allanor.WaveManager.Client.Services.HttpServices.RecordServices;
using Allanor.WaveManager.Shared.DTO.Records;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Allanor.WaveManager.Client.Components.ChartComponents;

public class BandwidthTXDroppedTraceComponent : BandwidthBaseProcessedTraceComponent
{
	#region [Services]
	[Inject] private BandwidthRecordService _bandwidthRecordService { get; set; }
	[Inject] private IStringLocalizer<BandwidthTXDroppedTraceComponent> _localize { get; set; }
	#endregion

	#region [Methods]
	protected override string GetChartTitle()
	{
		return _localize["Dropped packets (TX)"];
    }
    protected override string GetTraceName()
    {
        // A fixed, untranslated identifier for this trace.
        return "BandwidthTXDropped";
    }
	protected override async Task<IEnumerable<IRecordSerieVM>> LoadRecordSerieVMsAsync(List<TraceInvolvedItemRecordRequest> involvedItemRecordRequests)
	{
		var filteredRecordRequestDTO = new FilteredMultipleProductItemRecordRequestDTO()
		{
			FilteredProductItemRecordRequests = involvedItemRecordRequests.Select(request =>
			{
				// Each involved item contributes one filter; an empty request list yields an empty
				// filter list.
				return new FilteredProductItemRecordRequestDTO()
				{
					ProductItemId = request.TraceInvolvedItem.ProductItemId,
					ProductItemType = request.TraceInvolvedItem.ProductItemType,
					FromDateTime_Utc = request.DateFrom,
                    ToDateTime_Utc = request.DateTo
                };
            }).ToList()
        };
		var bandwidthRecordSeriesDTO = await _bandwidthRecordService.GetMultipleFilteredTXDroppedRecords(filteredRecordRequestDTO);
        return bandwidthRecordSeriesDTO.Select(bandwidthRecordSerieDTO =>
        {
			// ToList materializes the wrapped series instead of returning a deferred query.
			return new BandwidthPacketsRecordSerieVM(bandwidthRecordSerieDTO);
        }).ToList();
    }
	#endregion
}
