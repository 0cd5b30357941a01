/*
 * Wraps one RSRP record, passing time, series identifier and colour through and converting its
 * value to decimal without scaling, with a missing value kept as null.
 */
using Allanor.WaveManager.Shared.DTO.Records;

namespace Allanor.WaveManager.Client.Components.ChartComponents.ViewModels;

public class CellularElementRsrpRecordVM : IRecordVM
{
    private ProductItemRecordDTO _model;
    public DateTime DateTime_Utc => _model.DateTime_Utc;
    public string SerieIdentifier => _model.SerieIdentifier;
    public string SerieChartColor => _model.SerieChartColor;
    public decimal? Value => _model.Value != null ? (decimal)_model.Value! : null;

    public CellularElementRsrpRecordVM(ProductItemRecordDTO dto)
    {
        this._model = dto;
    }
}
