/*
 * Charts processed received packets for the involved items chosen by
 * BandwidthBaseProcessedTraceComponent. LoadRecordSerieVMsAsync builds one filter per item request
 * from the item id, item type and UTC date range. It sends the whole batch through
 * GetMultipleFilteredRXProcessedRecords and wraps each returned series as a
 * BandwidthPacketsRecordSerieVM for the chart.
 */
using Allanor.WaveManager.Client.Components.ChartComponents.ViewModels;
using Allanor.WaveManager.Client.Services.HttpServices.RecordServices;
using Allanor.WaveManager.Shared.DTO.Records;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Allanor.WaveManager.Client.Components.ChartComponents;

public class BandwidthRXProcessedTraceComponent : BandwidthBaseProcessedTraceComponent
{
	#region [Services]
	[Inject] private BandwidthRecordService _bandwidthRecordService { get; set; }
	[Inject] private IStringLocalizer<BandwidthRXProcessedTraceComponent> _localize { get; set; }
	#endregion

	#region [Methods]
	protected override string GetChartTitle()
	{
		return _localize["Processed packets (RX)"];
    }
    protected override string GetTraceName()
    {
        // A non-localized identifier for this trace; the title above is the text that gets
        // translated.
        return "BandwidthRXProcessed";
    }
	protected override async Task<IEnumerable<IRecordSerieVM>> LoadRecordSerieVMsAsync(List<TraceInvolvedItemRecordRequest> involvedItemRecordRequests)
	{
		var filteredRecordRequestDTO = new FilteredMultipleProductItemRecordRequestDTO()
		{
			FilteredProductItemRecordRequests = involvedItemRecordRequests.Select(request =>
			{
				// DateFrom and DateTo are copied straight into the UTC range fields, so the
				// requests must already hold UTC values.
				return new FilteredProductItemRecordRequestDTO()
				{
					ProductItemId = request.TraceInvolvedItem.ProductItemId,
					ProductItemType = request.TraceInvolvedItem.ProductItemType,
					FromDateTime_Utc = request.DateFrom,
					ToDateTime_Utc = request.DateTo
				};
			}).ToList()
		};
		var bandwidthRecordSeriesDTO = await _bandwidthRecordService.GetMultipleFilteredRXProcessedRecords(filteredRecordRequestDTO);
		return bandwidthRecordSeriesDTO.Select(bandwidthRecordSerieDTO =>
		{
			// Every returned series becomes one packet-count view model; ToList evaluates the
			// projection immediately.
			return new BandwidthPacketsRecordSerieVM(bandwidthRecordSerieDTO);
		}).ToList();
	}

	#endregion
}
