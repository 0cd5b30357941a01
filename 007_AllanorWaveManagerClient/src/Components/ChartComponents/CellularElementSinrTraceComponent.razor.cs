/*
 * Supplies the SINR trace for cellular elements through the same BaseTraceComponent hooks as the
 * SIM trace, differing in the record call, the serie view model, the dB axis and the value
 * formatting. Items come from the product's cellular elements, each tagged CellularElement, and
 * the requests built around them are sent in one batch to GetFilteredMultipleSinrRecords. Axis
 * labels and tooltips share one JavaScript formatter. It shows 'Not Connected' for values at or
 * below ChartTools.NOT_CONNECTED_THRESHOLD_SINR_VALUE and the number to two decimals otherwise.
 */
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Client.Services.HttpServices.RecordServices;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.DTO.Records;
using Allanor.WaveManager.Shared.Enums;
using ApexCharts;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Allanor.WaveManager.Shared.Tools;
using Allanor.WaveManager.Client.Components.ChartComponents.ViewModels;

namespace Allanor.WaveManager.Client.Components.ChartComponents;

public class CellularElementSinrTraceComponent : BaseTraceComponent
{
    [Inject]
    private CellularElementService _cellularElementService { get; set; } = default!;

    [Inject]
    private CellularElementRecordService _cellularElementRecordService { get; set; } = default!;
    
    [Inject]
    private IStringLocalizer<CellularElementSinrTraceComponent> _localize { get; set; } = default!;
    

    protected override string GetChartTitle()
    {
        return _localize["Signal to Interference plus Noise Ratio (SINR)"];
    }

    protected override string GetTraceName()
    {
        return "CellularElementSinr";
    }
    
    protected override async Task<List<TraceInvolvedItem>> GetTraceInvolvedItemsAsync(string productId)
    {
        return (await _cellularElementService.GetFilteredProductItemsAPI(productId)).Select(cellularElement => new TraceInvolvedItem()
        {
            ProductItemId = cellularElement.Id,
            ProductItemType = EProductItemType.CellularElement
        }).ToList();
    }

    /// <summary>
    /// Each returned serie DTO becomes one CellularElementSinrRecordSerieVM; the request dates,
    /// nulls included, are passed through unchanged as the UTC bounds.
    /// </summary>
    protected override async Task<IEnumerable<IRecordSerieVM>> LoadRecordSerieVMsAsync(List<TraceInvolvedItemRecordRequest> involvedItemRecordRequests)
    {
        ProductItemRecordSerieDTO[] cellularElementRecordSeriesDTO = await _cellularElementRecordService.GetFilteredMultipleSinrRecords(new FilteredMultipleProductItemRecordRequestDTO()
        {
            FilteredProductItemRecordRequests = involvedItemRecordRequests.Select(request => new FilteredProductItemRecordRequestDTO()
            {
                ProductItemId = request.TraceInvolvedItem.ProductItemId,
                ProductItemType = request.TraceInvolvedItem.ProductItemType,
                FromDateTime_Utc = request.DateFrom,
                ToDateTime_Utc = request.DateTo
            }).ToList()
        });
        return cellularElementRecordSeriesDTO.Select(cellularElementRecordSerieDTO => new CellularElementSinrRecordSerieVM(cellularElementRecordSerieDTO)).ToList();
    }
    
    protected override string GetTraceYAxisTitle()
    {
        return _localize["dB"];
    }

    protected override YAxisLabels GetTraceYAxisLabels()
    {
        // The doubled braces make the interpolated string emit literal JavaScript braces.
        // N_C_T_R_VALUE is a placeholder that Replace swaps for the threshold, so a value of 12.5
        // above the threshold shows as '12.50'.
        string formatterName = $"function (value) {{ return  ( value <= N_C_T_R_VALUE ? 'Not Connected' : Number(value).toFixed(2) ) ;}}";

        return new YAxisLabels()
        {
            Formatter = formatterName.Replace("N_C_T_R_VALUE", $"{ChartTools.NOT_CONNECTED_THRESHOLD_SINR_VALUE}"),
            OffsetX = 1,
            Style = new AxisLabelStyle()
            {
                Colors = new Color(new[] { "#000000" }),
                FontSize = "12px",
                FontWeight = "bold" 
            }
        };
    }

    protected override string GetTraceTooltipFormatter()
    {
        // Built exactly like the axis label formatter, so the tooltip and the axis agree on where
        // 'Not Connected' begins; edit both strings together.
        string formatterName = $"function (value) {{ return  ( value <= N_C_T_R_VALUE ? 'Not Connected' : Number(value).toFixed(2) ) ;}}";
        return formatterName.Replace("N_C_T_R_VALUE", $"{ChartTools.NOT_CONNECTED_THRESHOLD_SINR_VALUE}");
    }

    protected override string GetAdvancedDescription()
    {
        // Reuses the 'SIM details' key, giving the same advanced description as the SIM trace.
        return _localize["SIM details"];
    }

        
    protected override bool DoesTraceHaveAdvancedPresentation()
    {
        return true;
    }

    protected override string GetNoDataDescription()
    {
        return _localize["Please enable cellular statistics"];
    }

    protected override decimal GetDefaultYAxisMinimum()
    {
        // Default axis range is -10 to 100 dB with 5 ticks, taken from TraceConstants.
        return TraceConstants.MINIMUM_SINR_VALUE;
    }

    protected override decimal GetDefaultYAxisMaximum()
    {
        return TraceConstants.MAXIMUM_SINR_VALUE;
    }

    protected override int GetTraceTickAmount()
    {
        return TraceConstants.TICK_AMOUNT_SINR_VALUE;
    }
}
