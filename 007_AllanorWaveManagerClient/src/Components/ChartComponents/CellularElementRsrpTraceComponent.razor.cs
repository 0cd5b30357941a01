/*
 * Supplies the RSRP chart for cellular elements by overriding BaseTraceComponent's hooks. The
 * elements of a product are fetched and tagged as CellularElement items. Requests pairing those
 * items with UTC date ranges are then sent in one batched RSRP query. Each returned series is
 * wrapped in a CellularElementRsrpRecordSerieVM. Axis labels and tooltips share one JavaScript
 * formatter that maps readings at or below a "not connected" threshold from ChartTools to text,
 * while the default axis bounds and tick count come from TraceConstants.
 */
using Allanor.WaveManager.Client.Components.ChartComponents.ViewModels;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Client.Services.HttpServices.RecordServices;
using Allanor.WaveManager.Shared.DTO.Records;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Tools;
using ApexCharts;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Client.Components.ChartComponents;

public class CellularElementRsrpTraceComponent : BaseTraceComponent
{
    /// <summary>
    /// Injected by Blazor; provides the product's cellular elements.
    /// </summary>
    [Inject] private CellularElementService _cellularElementService {get;set;}
    /// <summary>
    /// Injected by Blazor; runs the batched RSRP record query.
    /// </summary>
    [Inject] private CellularElementRecordService _cellularElementRecordService { get; set; }
    [Inject] IStringLocalizer<CellularElementRsrpTraceComponent> _localize { get; set; }

    protected override string GetChartTitle()
    {
        return _localize["Reference Signal Received Power (RSRP)"] ;
    }

    protected override string GetTraceName()
    {
        // A constant, non-localized trace identifier, kept separate from the translated chart
        // title.
        return "CellularElementRsrp";
    }

    /// <summary>
    /// Maps every element returned for productId to a TraceInvolvedItem typed as CellularElement.
    /// An empty service result gives an empty list.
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
    /// All requests are folded into a single FilteredMultipleProductItemRecordRequestDTO, and
    /// DateFrom/DateTo go into the _Utc fields unchanged. The returned series are converted eagerly
    /// with ToList, so each CellularElementRsrpRecordSerieVM is created exactly once.
    /// </summary>
    protected override async Task<IEnumerable<IRecordSerieVM>> LoadRecordSerieVMsAsync(List<TraceInvolvedItemRecordRequest> involvedItemRecordRequests)
    {
        var cellularElementRecordSerieDTOs = await _cellularElementRecordService.GetFilteredMultipleRsrpRecords(new FilteredMultipleProductItemRecordRequestDTO()
        {
            FilteredProductItemRecordRequests = involvedItemRecordRequests.Select(request => new FilteredProductItemRecordRequestDTO()
            {
                ProductItemId =  request.TraceInvolvedItem.ProductItemId,
                ProductItemType = request.TraceInvolvedItem.ProductItemType,
                FromDateTime_Utc = request.DateFrom,
                ToDateTime_Utc = request.DateTo,
            }).ToList()
        });
        
        return cellularElementRecordSerieDTOs.Select(cellularElementRecordSerieDTO => new CellularElementRsrpRecordSerieVM(cellularElementRecordSerieDTO)).ToList();

    }

    protected override string GetTraceYAxisTitle()
    {
        return _localize["dBm"];

    }
    
    protected override YAxisLabels GetTraceYAxisLabels()
    {
        // The comparison is inclusive: a reading equal to the threshold also shows 'Not
        // Connected'. Any reading above it is rounded to two decimals, so -80 becomes '-80.00'.
        string formatter2 = @"function (value) { return  ( value <= N_C_T_R_VALUE ? 'Not Connected' : Number(value).toFixed(2) ) ;}";
        
        return new YAxisLabels()
        {
            Formatter = formatter2.Replace("N_C_T_R_VALUE", $"{ChartTools.NOT_CONNECTED_THRESHOLD_RSRP_VALUE}"),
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
        // The tooltip uses exactly the same logic as the axis labels, with no unit suffix. Both
        // formatters must be kept in step if the rule changes.
        string formatter = "function (value) { return  ( value <= N_C_T_R_VALUE ? 'Not Connected' : Number(value).toFixed(2) ) ;}";

        return formatter.Replace("N_C_T_R_VALUE", $"{ChartTools.NOT_CONNECTED_THRESHOLD_RSRP_VALUE}");
    }
    
    protected override string GetAdvancedDescription() => _localize["SIM details"];
    /// <summary>
    /// Always true, which pairs the trace with the localized 'SIM details' description.
    /// </summary>
    protected override bool DoesTraceHaveAdvancedPresentation() => true;
    protected override string GetNoDataDescription()
    {
        return _localize["Please enable cellular statistics"];

    }

    /// <summary>
    /// The default y-axis range comes from TraceConstants, while the "not connected" cut-off comes
    /// from ChartTools. The two are independent values.
    /// </summary>
    protected override decimal GetDefaultYAxisMinimum()
    {
        return TraceConstants.MINIMUM_RSRP_VALUE;
    }

    protected override decimal GetDefaultYAxisMaximum()
    {
        return TraceConstants.MAXIMUM_RSRP_VALUE;
    }

    protected override int GetTraceTickAmount()
    {
        return TraceConstants.TICK_AMOUNT_RSRP_VALUE;
    }
}
