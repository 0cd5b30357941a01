using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Shared.DTO.Records
{
    /// <summary>
    /// Chart series of bandwidth samples for one product item. The color falls back to gray when
    /// set empty.
    /// </summary>
    public class BandwidthRecordSerieDTO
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
        /// Chart color used for the wireless interface RSSI or chart color of the wired interface flow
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
                // A null or empty color is replaced with the default gray, so it is never stored
                // empty after a set.
                if (string.IsNullOrEmpty(value)) _chartColor = "#5C5C5C";
                else _chartColor = value;
            }
        }
        /// <summary>
        /// List of statistics
        /// </summary>
        public List<BandwidthRecordDTO> Datas { get; set; } = [];

        #endregion
    }
}
