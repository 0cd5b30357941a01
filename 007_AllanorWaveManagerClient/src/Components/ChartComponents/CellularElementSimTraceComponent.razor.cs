/*
 * Supplies the SIM-slot trace for cellular elements by overriding BaseTraceComponent hooks for the
 * title, trace name, charted items, record loading and Y-axis presentation.
 * GetTraceInvolvedItemsAsync turns each cellular element of a product into a TraceInvolvedItem.
 * LoadRecordSerieVMsAsync receives those items back, each wrapped in a
 * TraceInvolvedItemRecordRequest with a date window. The axis is pinned to 0–3 and labelled so
 * that only the values 1 and 2 show as SIM names.
 */
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Client.Services.HttpServices.RecordServices;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.DTO.Records;
using Allanor.WaveManager.Shared.Enums;
using ApexCharts;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Allanor.WaveManager.Client.Components.ChartComponents.ViewModels;

namespace Allanor.WaveManager.Client.Components.ChartComponents;

public class CellularElementSimTraceComponent : BaseTraceComponent
{
    [Inject]
    private CellularElementService _cellularElementService { get; set; } = default!;

    [Inject]
    private CellularElementRecordService _cellularElementRecordService { get; set; } = default!;
    
    [Inject]
    private IStringLocalizer<CellularElementSimTraceComponent> _localize { get; set; } = default!;
    

    protected override string GetChartTitle()
    {
        return _localize["Current SIM"];
    }

    protected override string GetTraceName()
    {
        return "CellularElementSim";
    }
    
    /// <summary>
    /// Every element returned for the product is tagged CellularElement, so the record requests
    /// built later always carry that type; an empty result yields an empty list.
    /// </summary>
    protected override async Task<List<TraceInvolvedItem>> GetTraceInvolvedItemsAsync(string productId)
    {
        return (await _cellularElementService.GetFilteredProductItemsAPI(productId)).Select(cellularElement => new TraceInvolvedItem()
        {
            ProductItemId = cellularElement.Id,
            ProductItemType = EProductItemType.CellularElement
        }).ToList();
    }

    /// <summary>
    /// All requests go out in one batched call, with each request's item id, type and nullable
    /// dates copied field for field. Each returned serie DTO becomes one
    /// CellularElementSimRecordSerieVM, in the order the service returns them.
    /// </summary>
    protected override async Task<IEnumerable<IRecordSerieVM>> LoadRecordSerieVMsAsync(List<TraceInvolvedItemRecordRequest> involvedItemRecordRequests)
    {
        ProductItemRecordSerieDTO[] cellularElementRecordSeriesDTO = await _cellularElementRecordService.GetFilteredMultipleSimRecords(new FilteredMultipleProductItemRecordRequestDTO()
        {
            FilteredProductItemRecordRequests = involvedItemRecordRequests.Select(request => new FilteredProductItemRecordRequestDTO()
            {
                ProductItemId = request.TraceInvolvedItem.ProductItemId,
                ProductItemType = request.TraceInvolvedItem.ProductItemType,
                FromDateTime_Utc = request.DateFrom,
                ToDateTime_Utc = request.DateTo
            }).ToList()
        });
        return cellularElementRecordSeriesDTO.Select(cellularElementRecordSerieDTO => new CellularElementSimRecordSerieVM(cellularElementRecordSerieDTO)).ToList();
    }
    
    protected override string GetTraceYAxisTitle()
    {
        return _localize[""];
    }

    /// <summary>
    /// Tooltip text shows ' SIM 1' for 1, ' SIM 2' for 2 and an empty string for any other value;
    /// it matches the Y-axis label formatter below, so change both together.
    /// </summary>
    protected override string GetTraceTooltipFormatter()
    {
        return $"function (value) {{ return  ( value == 1.0 ? ' SIM 1' : ( value == 2.0 ? ' SIM 2' :  '' ) ) ;}}";
    }

    protected override string GetAdvancedDescription()
    {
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
        // With the range 0 to 3, the SIM values 1 and 2 sit one unit inside each edge, and the
        // formatter gives the edge ticks blank labels.
        return TraceConstants.MINIMUM_SIM_VALUE;
    }

    protected override decimal GetDefaultYAxisMaximum()
    {
        return TraceConstants.MAXIMUM_SIM_VALUE;
    }

    protected override YAxisLabels GetTraceYAxisLabels()
    {
        return new YAxisLabels()
        {
            Formatter = $"function (value) {{ return  ( value == 1.0 ? ' SIM 1' : ( value == 2.0 ? ' SIM 2' :  '' ) ) ;}}",
            OffsetX = 5.3,
            Style = new AxisLabelStyle()
            {
                Colors = new Color(new[] { "#000000" }),
                FontSize = "12px",
                FontWeight = "bold" 
            }
        };
    }

    /// <summary>
    /// Straight segments between points, so a switch between SIM 1 and SIM 2 is drawn as a direct
    /// line rather than a smoothed curve.
    /// </summary>
    protected override Stroke GetTraceStroke()
    {
        return new ()
        {
            Curve = Curve.Straight
        };
    }

    protected override int GetTraceTickAmount()
    {
        return TraceConstants.TICK_AMOUNT_SIM_VALUE;
    }
}
