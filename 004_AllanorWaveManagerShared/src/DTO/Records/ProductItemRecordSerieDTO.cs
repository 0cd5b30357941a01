using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Shared.DTO.Records
{
    /// <summary>
    /// Chart series of item records. IsDataAggregated tells whether the series itself or each
    /// point's SerieIdentifier defines the grouping.
    /// </summary>
    public class ProductItemRecordSerieDTO
    {
        #region Properties

        /// <summary>
        /// Product (WAVE) unique identifier
        /// </summary>
        public string? ProductId { get; set; }
        /// <summary>
        /// Product item unique identifier
        /// </summary>
        public int ProductItemId { get; set; }
        /// <summary>
        /// Product item type
        /// </summary>
        public EProductItemType ProductItemType { get; set; }
        /// <summary>
        /// Global chart color used for the items
        /// </summary>
        private string _chartColor;
        /// <summary>
        /// The getter returns null until the setter has run once, since the backing field has no
        /// initializer.
        /// </summary>
        public string ChartColor
        {
            get => _chartColor;
            set
            {
                // A null or empty color is replaced with the default gray.
                if (string.IsNullOrEmpty(value)) _chartColor = "#5C5C5C";
                else _chartColor = value;
            }
        }
        /// <summary>
        /// Could be true if data are agregated as serie on server: for exemple Bandwidth/Wireless interface
        /// with RX and TX values. If false, just the serie identifier on datas are used
        /// </summary>
        public bool IsDataAggregated { get; set; }
        /// <summary>
        /// List of statistics
        /// </summary>
        public List<ProductItemRecordDTO> Datas { get; set; } = [];

        #endregion
    }
}
