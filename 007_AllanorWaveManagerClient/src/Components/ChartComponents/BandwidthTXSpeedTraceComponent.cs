/*
 * Supplies the transmit speed variant of a bandwidth trace chart: a localized title, a fixed trace
 * name, and a loader that sends every requested item with its date range in one record query and
 * wraps each returned series in a speed view model.
 */
using Allanor.WaveManager.Client.Components.ChartComponents.ViewModels;
using Allanor.WaveManager.Client.Services.HttpServices.RecordServices;
using Allanor.WaveManager.Shared.DTO.Records;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;

namespace Allanor.WaveManager.Client.Components.ChartComponents;

public class BandwidthTXSpeedTraceComponent : BandwidthBaseSpeedTraceComponent
{
    #region inject
    [Inject]
    private BandwidthRecordService _bandwidthRecordService { get; set; }

    [Inject]
    private IStringLocalizer<BandwidthTXSpeedTraceComponent> _localize { get; set; }
    #endregion

    protected override string GetChartTitle()
    {
        // The English text is the lookup key and is shown as-is when untranslated.
        return _localize["Tracing bytes (TX)"];
    }

    protected override string GetTraceName()
    {
        // Culture-independent identifier, unlike the title.
        return "BandwidthTXSpeed";
    }

    protected override async Task<IEnumerable<IRecordSerieVM>> LoadRecordSerieVMsAsync(List<TraceInvolvedItemRecordRequest> involvedItemRecordRequests)
    {
        // Same request mapping as the processed-packets chart, but against the transmit speed
        // records.
        ProductItemRecordSerieDTO[] recordDtos = await _bandwidthRecordService.GetMultipleFilteredTXSpeedRecords(new FilteredMultipleProductItemRecordRequestDTO()
        {
            FilteredProductItemRecordRequests = involvedItemRecordRequests.Select(request => new FilteredProductItemRecordRequestDTO()
            {
                ProductItemId = request.TraceInvolvedItem.ProductItemId,
                ProductItemType = request.TraceInvolvedItem.ProductItemType,
                FromDateTime_Utc = request.DateFrom,
                ToDateTime_Utc = request.DateTo
            }).ToList()
        });

        // Speed view models rather than packet ones, one per returned series.
        return recordDtos.Select(bandwidthRecordSerieDTO => new BandwidthSpeedRecordSerieVM(bandwidthRecordSerieDTO)).ToList();
    }
}
