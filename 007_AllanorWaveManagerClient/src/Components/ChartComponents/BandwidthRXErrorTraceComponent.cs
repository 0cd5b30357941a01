/*
 * Charts received packets counted as errors for the involved items chosen by
 * BandwidthBaseProcessedTraceComponent. LoadRecordSerieVMsAsync maps each item request to a filter
 * with the item id, item type and UTC date range. It batches all the filters into one
 * GetMultipleFilteredRXErrorRecords call and turns each returned series into a
 * BandwidthPacketsRecordSerieVM.
 */
using Allanor.WaveManager.Client.Components.ChartComponents.ViewModels;
using Allanor.WaveManager.Client.Services.HttpServices.RecordServices;
using Allanor.WaveManager.Shared.DTO.Records;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Allanor.WaveManager.Client.Components.ChartComponents;

public class BandwidthRXErrorTraceComponent : BandwidthBaseProcessedTraceComponent
{
	#region [Services]
	[Inject] private BandwidthRecordService _bandwidthRecordService { get; set; }
	[Inject] private IStringLocalizer<BandwidthRXErrorTraceComponent> _localize { get; set; }
	#endregion

	#region [Methods]
	protected override string GetChartTitle()
	{
		return _localize["Error packets (RX)"];
    }
    protected override string GetTraceName()
    {
        // A constant trace identifier, kept apart from the localized chart title.
        return "BandwidthRXError";
    }
	protected override async Task<IEnumerable<IRecordSerieVM>> LoadRecordSerieVMsAsync(List<TraceInvolvedItemRecordRequest> involvedItemRecordRequests)
	{
		var filteredRecordRequestDTO = new FilteredMultipleProductItemRecordRequestDTO()
		{
			FilteredProductItemRecordRequests = involvedItemRecordRequests.Select(request =>
			{
				// Each involved item gets its own filter, so items can be queried over different
				// date ranges in the same call.
				return new FilteredProductItemRecordRequestDTO()
				{
					ProductItemId = request.TraceInvolvedItem.ProductItemId,
					ProductItemType = request.TraceInvolvedItem.ProductItemType,
					FromDateTime_Utc = request.DateFrom,
					ToDateTime_Utc = request.DateTo
				};
			}).ToList()
		};
		var bandwidthRecordSeriesDTO = await _bandwidthRecordService.GetMultipleFilteredRXErrorRecords(filteredRecordRequestDTO);
		return bandwidthRecordSeriesDTO.Select(bandwidthRecordSerieDTO =>
		{
			// The projection is materialized with ToList before it is returned.
			return new BandwidthPacketsRecordSerieVM(bandwidthRecordSerieDTO);
		}).ToList();
	}

	#endregion
}
