/*
 * Turns a SIM series transfer object into a chart series of CellularElementSimRecordVM records.
 * GetDefaultSerie gives the empty series that the grouping method on IRecordSerieVM fills,
 * GetTransitionSerie links the last record to a following one, and the axis range here is fixed
 * rather than taken from the data.
 */
using Allanor.WaveManager.Shared.DTO.Records;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Client.Components.ChartComponents.ViewModels;

public class CellularElementSimRecordSerieVM : IRecordSerieVM
{
    private ProductItemRecordSerieDTO _model;
    public List<IRecordVM> Datas { get; set; }
    public string ProductId { get; set; }
    public int ProductItemId { get; set; }
    public EProductItemType ProductItemType { get; set; }
    public string ChartColor { get; set; }
    public bool IsDataAggregated { get; set; }

    public CellularElementSimRecordSerieVM() { }

    public CellularElementSimRecordSerieVM(ProductItemRecordSerieDTO dto)
    {
        _model = dto;
        ProductId = _model.ProductId;
        ProductItemId = _model.ProductItemId;
        ProductItemType = _model.ProductItemType;
        // ToList gives Datas its own list, apart from the transfer object's.
        Datas = _model.Datas.Select(record => new CellularElementSimRecordVM(record)).ToList<IRecordVM>();
        ChartColor = _model.ChartColor;
        IsDataAggregated = _model.IsDataAggregated;
    }

    public IRecordSerieVM GetDefaultSerie()
    {
        return new CellularElementSimRecordSerieVM() { Datas = new List<IRecordVM>() };
    }

    public IRecordSerieVM GetTransitionSerie(IRecordVM toRecordVM)
    {
        // Requires at least one record in Datas, because Last throws on an empty list.
        return new CellularElementSimRecordSerieVM()
        {
            ProductId = ProductId,
            ProductItemId = ProductItemId,
            ProductItemType = ProductItemType,
            ChartColor = $"{ChartColor}70", // Get the transition serie with 44% opacity (by writing the opacity with base 16 of 44% -> 0.44 * 255 = 112 = 70 base 16)
            Datas = new List<IRecordVM>() { Datas.Last(), toRecordVM }
        };
    }

    public (decimal, decimal) GetOffsetMinimumMaximumValues()
    {
        // Ignores Datas: the axis spans the fixed SIM bounds whatever the records hold, and no
        // padding is added.
        return (TraceConstants.MINIMUM_SIM_VALUE, TraceConstants.MAXIMUM_SIM_VALUE);
    }
}
