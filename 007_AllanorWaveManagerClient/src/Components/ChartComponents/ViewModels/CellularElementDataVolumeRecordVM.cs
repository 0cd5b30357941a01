/*
 * Wraps one data-volume record for charting, passing time, series identifier and colour through
 * and dividing the value by 1024 twice, so 3145728 becomes 3.
 */
using Allanor.WaveManager.Shared.DTO.Records;

namespace Allanor.WaveManager.Client.Components.ChartComponents.ViewModels;

public class CellularElementDataVolumeRecordVM : IRecordVM
{
    private ProductItemRecordDTO _model;
    public DateTime DateTime_Utc => _model.DateTime_Utc;
    public string SerieIdentifier => _model.SerieIdentifier;
    public string SerieChartColor => _model.SerieChartColor;
    public decimal? Value => _model.Value != null ? ((decimal)_model.Value.Value / 1024) / 1024 : null;

    public CellularElementDataVolumeRecordVM(ProductItemRecordDTO dto)
    {
        this._model = dto;
    }
}
