/*
 * Wraps one ProductItemRecordDTO as an IRecordVM for association charts. Each property reads from
 * the DTO on access, and the value is cast to a nullable decimal so series can skip missing
 * values.
 */
using Allanor.WaveManager.Shared.DTO.Records;


namespace Allanor.WaveManager.Client.Components.ChartComponents.ViewModels
{
    public class WirelessInterfaceAssociationRecordVM : IRecordVM
    {
        private ProductItemRecordDTO _model;

        public WirelessInterfaceAssociationRecordVM(ProductItemRecordDTO dto)
        {
            _model = dto;
        }

        public DateTime DateTime_Utc => _model.DateTime_Utc;

        public string SerieIdentifier => _model.SerieIdentifier;

        public string SerieChartColor => _model.SerieChartColor;

        public decimal? Value => (decimal?)_model.Value;
    }
}
