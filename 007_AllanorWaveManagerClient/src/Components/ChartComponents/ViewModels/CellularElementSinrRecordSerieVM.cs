/*
 * Turns an SINR series transfer object into a chart series of CellularElementSinrRecordVM records.
 * GetDefaultSerie returns the empty series that the grouping method on IRecordSerieVM fills,
 * GetTransitionSerie joins the last record to a following one in a translucent colour, and
 * GetOffsetMinimumMaximumValues pads the observed SINR range within fixed bounds.
 */
using Allanor.WaveManager.Shared.DTO.Records;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Client.Components.ChartComponents.ViewModels;

public class CellularElementSinrRecordSerieVM : IRecordSerieVM
{
    private ProductItemRecordSerieDTO _model;
    public List<IRecordVM> Datas { get; set; }
    public string ProductId { get; set; }
    public int ProductItemId { get; set; }
    public EProductItemType ProductItemType { get; set; }
    public string ChartColor { get; set; }
    public bool IsDataAggregated { get; set; }

    public CellularElementSinrRecordSerieVM() { }

    public CellularElementSinrRecordSerieVM(ProductItemRecordSerieDTO dto)
    {
        _model = dto;
        ProductId = _model.ProductId;
        ProductItemId = _model.ProductItemId;
        ProductItemType = _model.ProductItemType;
        // Adding or removing records in the transfer object afterwards does not change Datas,
        // since ToList copies the sequence into a new list.
        Datas = _model.Datas.Select(record => new CellularElementSinrRecordVM(record)).ToList<IRecordVM>();
        ChartColor = _model.ChartColor;
        IsDataAggregated = _model.IsDataAggregated;
    }

    public IRecordSerieVM GetDefaultSerie()
    {
        return new CellularElementSinrRecordSerieVM() { Datas = new List<IRecordVM>() };
    }

    public IRecordSerieVM GetTransitionSerie(IRecordVM toRecordVM)
    {
        // Last throws if Datas is empty, so at least one record is required.
        return new CellularElementSinrRecordSerieVM()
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
        // If no record has a value, the null result falls back to the SINR bounds.
        decimal minDataValue = Datas.Where(r => r.Value != null).Select(r => r.Value).Min() ?? TraceConstants.MINIMUM_SINR_VALUE;
        decimal maxDataValue = Datas.Where(r => r.Value != null).Select(r => r.Value).Max() ?? TraceConstants.MAXIMUM_SINR_VALUE;

        // Example: values 2 and 3 with a padding constant above 1 give padding 1, so the range is
        // 1 to 4 before clamping.
        decimal dataPaddingValue = Math.Min(maxDataValue != minDataValue ? maxDataValue - minDataValue : TraceConstants.PADDING_SINR_VALUE, TraceConstants.PADDING_SINR_VALUE);
        decimal minDataValueWithPadding = Math.Max(minDataValue - dataPaddingValue, TraceConstants.MINIMUM_SINR_VALUE);
        // Both ends are held inside the SINR bounds.
        decimal maxDataValueWithPadding = Math.Min(maxDataValue + dataPaddingValue, TraceConstants.MAXIMUM_SINR_VALUE);

        return (
            minDataValueWithPadding,
            maxDataValueWithPadding
        );
    }
}
