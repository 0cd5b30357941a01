/*
 * Turns a data-volume series transfer object into a chart series whose records are wrapped in
 * CellularElementDataVolumeRecordVM, so the values it holds are already scaled. The grouping
 * method on IRecordSerieVM fills the empty series from GetDefaultSerie, GetTransitionSerie joins
 * the last record to a following one, and GetOffsetMinimumMaximumValues derives the value-axis
 * range from the held records.
 */
using Allanor.WaveManager.Shared.DTO.Records;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Client.Components.ChartComponents.ViewModels;

public class CellularElementDataVolumeRecordSerieVM : IRecordSerieVM
{
    private ProductItemRecordSerieDTO _model;
    public List<IRecordVM> Datas { get; set; }
    public string ProductId { get; set; }
    public int ProductItemId { get; set; }
    public EProductItemType ProductItemType { get; set; }
    public string ChartColor { get; set; }
    public bool IsDataAggregated { get; set; }

    public CellularElementDataVolumeRecordSerieVM() { }

    public CellularElementDataVolumeRecordSerieVM(ProductItemRecordSerieDTO dto)
    {
        _model = dto;
        ProductId = _model.ProductId;
        ProductItemId = _model.ProductItemId;
        ProductItemType = _model.ProductItemType;
        Datas = _model.Datas.Select(record => new CellularElementDataVolumeRecordVM(record)).ToList<IRecordVM>();
        ChartColor = _model.ChartColor;
        IsDataAggregated = _model.IsDataAggregated;
    }

    public IRecordSerieVM GetDefaultSerie()
    {
        return new CellularElementDataVolumeRecordSerieVM() { Datas = new List<IRecordVM>() };
    }

    public IRecordSerieVM GetTransitionSerie(IRecordVM toRecordVM)
    {
        // Datas must hold at least one record, because Last throws on an empty list;
        // IsDataAggregated keeps its default false here.
        return new CellularElementDataVolumeRecordSerieVM()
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
        // Min and Max over nullable decimals return null when no record has a value, and the
        // constants then supply the range.
        decimal minDataValue = Datas.Where(r => r.Value != null).Select(r => r.Value).Min() ?? TraceConstants.MINIMUM_DATA_VOLUME_VALUE;
        decimal maxDataValue = Datas.Where(r => r.Value != null).Select(r => r.Value).Max() ?? TraceConstants.MAXIMUM_DATA_VOLUME_VALUE;

        // Padding is the spread capped at the padding constant, or the constant alone when all
        // values are equal; values 3 and 5 with a constant above 2 give padding 2 and a range of 1
        // to 7, before the lower floor applies.
        decimal dataPaddingValue = Math.Min(maxDataValue != minDataValue ? maxDataValue - minDataValue : TraceConstants.PADDING_DATA_VOLUME_VALUE, TraceConstants.PADDING_DATA_VOLUME_VALUE);
        decimal minDataValueWithPadding = Math.Max(minDataValue - dataPaddingValue, TraceConstants.MINIMUM_DATA_VOLUME_VALUE);
        // Only the lower end is clamped; the upper end follows the data.
        decimal maxDataValueWithPadding = maxDataValue + dataPaddingValue;

        return (
            minDataValueWithPadding,
            maxDataValueWithPadding
        );
    }
}
