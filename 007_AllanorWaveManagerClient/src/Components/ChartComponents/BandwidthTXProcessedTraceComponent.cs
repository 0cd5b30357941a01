/*
 * Supplies the transmit processed-packets variant of a bandwidth trace chart: a localized title, a
 * fixed trace name, and a loader that turns the requested items into one batched record query and
 * wraps each returned series in a packets view model.
 */
using Allanor.WaveManager.Client.Components.ChartComponents.ViewModels;
using Allanor.WaveManager.Client.Services.HttpServices.RecordServices;
using Allanor.WaveManager.Shared.DTO.Records;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Allanor.WaveManager.Client.Components.ChartComponents;

public class BandwidthTXProcessedTraceComponent : BandwidthBaseProcessedTraceComponent
{
    #region inject
    [Inject]
    private BandwidthRecordService _bandwidthRecordService { get; set; }

    [Inject]
    private IStringLocalizer<BandwidthTXProcessedTraceComponent> _localize { get; set; }
    #endregion

    protected override string GetChartTitle()
    {
        // The English text is the lookup key, so it is shown as-is when no translation exists.
        return _localize["Processed packets (TX)"];
    }

    protected override string GetTraceName()
    {
        // Fixed identifier, kept apart from the localized title so it never changes with culture.
        return "BandwidthTXProcessed";
    }

    protected override async Task<IEnumerable<IRecordSerieVM>> LoadRecordSerieVMsAsync(List<TraceInvolvedItemRecordRequest> involvedItemRecordRequests)
    {
        // Each item keeps its own UTC date window; all requests travel in a single service call.
        ProductItemRecordSerieDTO[] recordDtos = await _bandwidthRecordService.GetMultipleFilteredTXProcessedRecords(new FilteredMultipleProductItemRecordRequestDTO()
        {
            FilteredProductItemRecordRequests = involvedItemRecordRequests.Select(request => new FilteredProductItemRecordRequestDTO()
            {
                ProductItemId = request.TraceInvolvedItem.ProductItemId,
                ProductItemType = request.TraceInvolvedItem.ProductItemType,
                FromDateTime_Utc = request.DateFrom,
                ToDateTime_Utc = request.DateTo
            }).ToList()
        });

        // One packets view model per returned series, in the order the service returns them.
        return recordDtos.Select(bandwidthRecordSerieDTO => new BandwidthPacketsRecordSerieVM(bandwidthRecordSerieDTO)).ToList();
    }
}
