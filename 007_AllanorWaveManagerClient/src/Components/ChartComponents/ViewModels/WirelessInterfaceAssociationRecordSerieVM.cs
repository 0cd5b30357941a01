/*
 * Turns a DTO serie for wireless interface association charts into view models. The DTO
 * constructor converts each record into a WirelessInterfaceAssociationRecordVM. The methods then
 * derive three things from that list: an empty default serie, a two-point transition serie, and a
 * padded value range for the chart axis. That range falls back to the associated-clients constants
 * when no record has a value.
 */
using Allanor.WaveManager.Shared.DTO.Records;
using Allanor.WaveManager.Shared.Enums;


namespace Allanor.WaveManager.Client.Components.ChartComponents.ViewModels
{
    public class WirelessInterfaceAssociationRecordSerieVM : IRecordSerieVM
    {
        /// <summary>
        /// Set only by the DTO constructor; it stays null when the parameterless constructor is
        /// used.
        /// </summary>
        private ProductItemRecordSerieDTO _model;

        public WirelessInterfaceAssociationRecordSerieVM()
        {
        }

        public WirelessInterfaceAssociationRecordSerieVM(ProductItemRecordSerieDTO dto)
        {
            _model = dto;

            ProductId = _model.ProductId;
            ProductItemId = _model.ProductItemId;
            ProductItemType = _model.ProductItemType;
            // Select keeps record order, and each view model is typed as IRecordVM so the list
            // fits the interface.
            Datas = _model.Datas.Select(record => new WirelessInterfaceAssociationRecordVM(record)).ToList<IRecordVM>();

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
            // Datas is set to an empty list so callers never see null here; the other properties
            // keep their defaults.
            return new WirelessInterfaceAssociationRecordSerieVM { Datas = new List<IRecordVM>() };
        }

        public IRecordSerieVM GetTransitionSerie(IRecordVM toRecordVM)
        {
            // Joins this serie's last record to toRecordVM, so Datas must not be empty, as Last
            // throws on an empty list. The color string gets "70" appended, and IsDataAggregated
            // is not copied, so it stays false.
            return new WirelessInterfaceAssociationRecordSerieVM
            {
                ProductId = this.ProductId,
                ProductItemId = this.ProductItemId,
                ProductItemType = this.ProductItemType,
                ChartColor = $"{this.ChartColor}70",
                Datas = new List<IRecordVM>
                {
                    Datas.Last(),
                    toRecordVM
                }
            };
        }

        public ValueTuple<decimal, decimal> GetOffsetMinimumMaximumValues()
        {
            // Records with null values are skipped; if none remain, Min and Max return null and
            // the constant bounds are used instead.
            var minimum = Datas.Where(r => r.Value.HasValue).Min(r => r.Value) ?? TraceConstants.MINIMUM_ASSOCIATED_CLIENTS_VALUE;
            var maximum = Datas.Where(r => r.Value.HasValue).Max(r => r.Value) ?? TraceConstants.MAXIMUM_ASSOCIATED_CLIENTS_VALUE;
            // The padding is the spread capped at the padding constant, or the padding constant
            // itself when all values are equal. For example, values 2 and 5 with a larger padding
            // give 3, so the top becomes 8 and the bottom is 2-3, raised to at least the minimum
            // constant.
            var difference = Math.Min(maximum != minimum ? maximum - minimum : TraceConstants.PADDING_ASSOCIATED_CLIENTS_VALUE, TraceConstants.PADDING_ASSOCIATED_CLIENTS_VALUE);

            var offsetMinimum = Math.Max(minimum - difference, TraceConstants.MINIMUM_ASSOCIATED_CLIENTS_VALUE);
            // Only the lower bound is clamped; the upper bound may exceed the maximum constant.
            var offsetMaximum = maximum + difference;

            return (offsetMinimum, offsetMaximum);
        }
    }
}
