/*
 * Supplies the cellular data-volume chart by overriding BaseTraceComponent's hooks.
 * GetTraceInvolvedItemsAsync lists the cellular elements filtered by a product id and tags each
 * one as EProductItemType.CellularElement. LoadRecordSerieVMsAsync takes requests that pair such
 * an item with a UTC date range, sends them together in one data-volume query, and wraps each
 * returned series in a CellularElementDataVolumeRecordSerieVM. The other overrides set the chart
 * texts, the default axis range, the tick count and the JavaScript formatters ApexCharts runs in
 * the browser. The only state is the injected services and localizer.
 */
using Allanor.WaveManager.Client.Components.ChartComponents.ViewModels;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Client.Services.HttpServices.RecordServices;
using Allanor.WaveManager.Shared.DTO.Records;
using Allanor.WaveManager.Shared.Enums;
using ApexCharts;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Client.Components.ChartComponents;

public class CellularElementDataVolumeTraceComponent:BaseTraceComponent
{
   /// <summary>
   /// Set by Blazor dependency injection; lists the cellular elements that make up the trace.
   /// </summary>
   [Inject] CellularElementService _cellularElementService { get; set; }
   /// <summary>
   /// Injected service that answers the batched data-volume query in LoadRecordSerieVMsAsync.
   /// </summary>
   [Inject] CellularElementRecordService _cellularElementRecordService { get; set; }
   /// <summary>
   /// Keys are the English display texts themselves, so editing a key changes which resource entry
   /// is looked up.
   /// </summary>
   [Inject] IStringLocalizer<CellularElementDataVolumeTraceComponent> _localize {get;set;}
   
   
    protected override string GetChartTitle()
    {
        return _localize["Data volume"];
    }

    /// <summary>
    /// A fixed identifier that is not localized, unlike the title.
    /// </summary>
    protected override string GetTraceName()
    {
        return "CellularElementDataVolume";
    }

    /// <summary>
    /// Yields one TraceInvolvedItem per element the service returns for productId, in the same
    /// order. If no elements are returned, the result is an empty list.
    /// </summary>
    protected override async Task<List<TraceInvolvedItem>> GetTraceInvolvedItemsAsync(string productId)
    {
        var cellularElementDTOs = await _cellularElementService.GetFilteredProductItemsAPI(productId);
        return cellularElementDTOs.Select(cellularElement =>
            new TraceInvolvedItem
            {
                ProductItemId = cellularElement.Id,
                ProductItemType = EProductItemType.CellularElement
            }).ToList();

    }

    /// <summary>
    /// Each request becomes one FilteredProductItemRecordRequestDTO that carries its item id, its
    /// type and DateFrom/DateTo as UTC bounds, so one call covers every element. ToList
    /// materializes the result, so each view model is built once and not on every enumeration.
    /// </summary>
    protected override async Task<IEnumerable<IRecordSerieVM>> LoadRecordSerieVMsAsync(List<TraceInvolvedItemRecordRequest> involvedItemRecordRequests)
    {
        var cellularElementRecordSerieDTOs = await _cellularElementRecordService.GetFilteredMultipleDataVolumeRecords(new FilteredMultipleProductItemRecordRequestDTO()
        {
            FilteredProductItemRecordRequests = involvedItemRecordRequests.Select(request => new FilteredProductItemRecordRequestDTO()
            {
                ProductItemId =  request.TraceInvolvedItem.ProductItemId,
                ProductItemType = request.TraceInvolvedItem.ProductItemType,
                FromDateTime_Utc = request.DateFrom,
                ToDateTime_Utc = request.DateTo,
            }).ToList()
        });
        
        return cellularElementRecordSerieDTOs.Select(cellularElementRecordSerieDTO => new CellularElementDataVolumeRecordSerieVM(cellularElementRecordSerieDTO)).ToList();

    }

    protected override string GetTraceYAxisTitle()
    {
        return _localize["Megabytes"];
    }

    protected override YAxisLabels GetTraceYAxisLabels()
    {
        // JavaScript source passed to ApexCharts as text, with N_V_T_DV_VALUE as a placeholder for
        // the threshold. The test is strict, so a value equal to the threshold already shows
        // 'Invalid value'. Below it, 7.5 shows as '7.50'.
        string formatter = @"function (value) { return value < N_V_T_DV_VALUE ?  Number(value).toFixed(2) : 'Invalid value';}";

        return new YAxisLabels()
        {
            Formatter = formatter.Replace("N_V_T_DV_VALUE", $"{TraceConstants.NOT_VALID_THRESHOLD_DATA_VOLUME_VALUE}"),
            OffsetX = 1,
            
            Style = new AxisLabelStyle()
            {
                Colors = new Color("#000000"),
                FontSize = "12px",
                FontWeight = "bold"
            }
        };
    }

    protected override string GetTraceTooltipFormatter()
    {
        // Uses the same test as the axis labels, but valid values get a ' Megabytes' suffix, which
        // does not go through the localizer.
        string formatter = @"function (value) { return value < N_V_T_DV_VALUE ?  Number(value).toFixed(2) + ' Megabytes' : 'Invalid value';}";

        return formatter.Replace("N_V_T_DV_VALUE", $"{TraceConstants.NOT_VALID_THRESHOLD_DATA_VOLUME_VALUE}");
    }

    /// <summary>
    /// Advanced presentation is always on for this trace, and its description is the localized 'SIM
    /// details' label.
    /// </summary>
    protected override string GetAdvancedDescription() => _localize["SIM details"];
    protected override bool DoesTraceHaveAdvancedPresentation() => true;


    protected override string GetNoDataDescription()
    {
        return _localize["Please enable cellular statistics"];

    }

    /// <summary>
    /// The default y-axis bounds and tick count come from TraceConstants rather than from the
    /// loaded data.
    /// </summary>
    protected override decimal GetDefaultYAxisMinimum()
    {
        return TraceConstants.MINIMUM_DATA_VOLUME_VALUE;
    }

    protected override decimal GetDefaultYAxisMaximum()
    {
        return TraceConstants.MAXIMUM_DATA_VOLUME_VALUE;
    }

    protected override int GetTraceTickAmount()
    {
        return TraceConstants.TICK_AMOUNT_DATA_VOLUME_VALUE;
    }
}
