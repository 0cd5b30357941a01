/*
 * Charts transmitted packets counted as errors for the involved items chosen by
 * BandwidthBaseProcessedTraceComponent. LoadRecordSerieVMsAsync turns each item request into a
 * filter carrying the item id, item type and UTC date range. It posts them all at once through
 * GetMultipleFilteredTXErrorRecords and builds one BandwidthPacketsRecordSerieVM per returned
 * series. It matches the RX error chart except for the service call and the texts.
 */
using Allanor.WaveManager.Client.Components.ChartComponents.ViewModels;
using Allanor.WaveManager.Client.Services.HttpServices.RecordServices;
using Allanor.WaveManager.Shared.DTO.Records;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Allanor.WaveManager.Client.Components.ChartComponents;

public class BandwidthTXErrorTraceComponent : BandwidthBaseProcessedTraceComponent
{
	#region [Services]
	[Inject] private BandwidthRecordService _bandwidthRecordService { get; set; }
	[Inject] private IStringLocalizer<BandwidthTXErrorTraceComponent> _localize { get; set; }
	#endregion

	#region [Methods]
	protected override string GetChartTitle()
	{
		return _localize["Error packets (TX)"];
    }
    protected override string GetTraceName()
    {
		// A constant trace identifier; only the title goes through localization.
		return "BandwidthTXError";
    }
	protected override async Task<IEnumerable<IRecordSerieVM>> LoadRecordSerieVMsAsync(List<TraceInvolvedItemRecordRequest> involvedItemRecordRequests)
	{
		var filteredRecordRequestDTO = new FilteredMultipleProductItemRecordRequestDTO()
		{
			FilteredProductItemRecordRequests = involvedItemRecordRequests.Select(request =>
			{
				// The request dates are passed on unchanged as the UTC range of each filter.
				return new FilteredProductItemRecordRequestDTO()
				{
					ProductItemId = request.TraceInvolvedItem.ProductItemId,
					ProductItemType = request.TraceInvolvedItem.ProductItemType,
					FromDateTime_Utc = request.DateFrom,
                    ToDateTime_Utc = request.DateTo
                };
            }).ToList()
        };
		var bandwidthRecordSeriesDTO = await _bandwidthRecordService.GetMultipleFilteredTXErrorRecords(filteredRecordRequestDTO);
        return bandwidthRecordSeriesDTO.Select(bandwidthRecordSerieDTO =>
        {
			// The projection is evaluated eagerly by ToList before it is handed back.
			return new BandwidthPacketsRecordSerieVM(bandwidthRecordSerieDTO);
        }).ToList();
    }
	#endregion
}
