/*
 * Turns a DTO serie of RSSI records into view models for charting. The DTO constructor turns each
 * record into a WirelessInterfaceRssiRecordVM. The methods build an empty default serie, a
 * two-point transition serie joining this serie to a next record, and a padded axis range. That
 * range is kept between the RSSI minimum and maximum constants.
 */
using Allanor.WaveManager.Shared.DTO.Records;
using Allanor.WaveManager.Shared.Enums;


namespace Allanor.WaveManager.Client.Components.ChartComponents.ViewModels
{
    public class WirelessInterfaceRssiRecordSerieVM : IRecordSerieVM
    {
        /// <summary>
        /// Set only by the DTO constructor; it stays null when the parameterless constructor is
        /// used.
        /// </summary>
        private ProductItemRecordSerieDTO _model;

        public WirelessInterfaceRssiRecordSerieVM()
        {
        }

        public WirelessInterfaceRssiRecordSerieVM(ProductItemRecordSerieDTO dto)
        {
            _model = dto;

            ProductId = _model.ProductId;
            ProductItemId = _model.ProductItemId;
            ProductItemType = _model.ProductItemType;
            // Select keeps record order, and each view model is typed as IRecordVM to match Datas.
            Datas = _model.Datas.Select(record => new WirelessInterfaceRssiRecordVM(record)).ToList<IRecordVM>();

            ChartColor = _model.ChartColor;
            IsDataAggregated = _model.IsDataAggregated;
        }

        public List<IRecordVM> Datas { get; set; }

        public string ProductId { get; set; }

        public int ProductItemId { get; set; }

        public EProductItemType ProductItemType { get; set; }

        public string ChartColor { get; set; }

        public bool IsDataAggregated { get; set; }

        public IRecordSerieVM GetDefaultSerie()
        {
            // Datas is an empty list rather than null; the other properties keep their defaults.
            return new WirelessInterfaceRssiRecordSerieVM { Datas = new List<IRecordVM>() };
        }

        public IRecordSerieVM GetTransitionSerie(IRecordVM toRecordVM)
        {
            // Datas must hold at least one record, since Last throws on an empty list. The color
            // is kept unchanged, and IsDataAggregated is not copied, so it is false.
            return new WirelessInterfaceRssiRecordSerieVM
            {
                ProductId = this.ProductId,
                ProductItemId = this.ProductItemId,
                ProductItemType = this.ProductItemType,
                ChartColor = this.ChartColor,
                Datas = new List<IRecordVM>
                {
                    Datas.Last(),
                    toRecordVM
                }
            };
        }

        public ValueTuple<decimal, decimal> GetOffsetMinimumMaximumValues()
        {
            // Null values are skipped; with none left, Min and Max yield null and the RSSI
            // constants are used.
            var minimum = Datas.Where(r => r.Value.HasValue).Min(r => r.Value) ?? TraceConstants.MINIMUM_RSSI_VALUE;
            var maximum = Datas.Where(r => r.Value.HasValue).Max(r => r.Value) ?? TraceConstants.MAXIMUM_RSSI_VALUE;
            // For example, values -70 and -60 with a larger padding give a difference of 10, so
            // the range is -80 to -50 before clamping. Equal values use the full padding constant.
            var difference = Math.Min(maximum != minimum ? maximum - minimum : TraceConstants.PADDING_RSSI_VALUE, TraceConstants.PADDING_RSSI_VALUE);

            var offsetMinimum = Math.Max(minimum - difference, TraceConstants.MINIMUM_RSSI_VALUE);
            // Both bounds are clamped, so neither goes past its RSSI constant.
            var offsetMaximum = Math.Min(maximum + difference, TraceConstants.MAXIMUM_RSSI_VALUE);

            return (offsetMinimum, offsetMaximum);
        }
    }
}
