using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Shared.DTO.Records
{
    /// <summary>
    /// Unpaged item record filter. A null date leaves that bound open.
    /// </summary>
    public class FilteredProductItemRecordRequestDTO
    {
        #region Properties

        /// <summary>
        /// Product item type (e.g: Gnss, CellularElement)
        /// </summary>
        public EProductItemType ProductItemType { get; set; }
        /// <summary>
        /// Product (WAVE) item unique identifier (e.g: First GNSS receiver)
        /// </summary>
        public int ProductItemId { get; set; }
        /// <summary>
        /// Start date time to filtering the chart
        /// </summary>
        public DateTime? FromDateTime_Utc { get; set; }
        /// <summary>
        /// End date time to filtering the chart
        /// </summary>
        public DateTime? ToDateTime_Utc { get; set; }

        #endregion
    }
}
