using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Shared.DTO.Records
{
    /// <summary>
    /// Product-level record filter. A null date leaves that bound open.
    /// </summary>
    public class FilteredProductRecordRequestDTO
    {
        #region Properties

        /// <summary>
        /// Product (WAVE) unique identifier (e.g: GNSS position)
        /// </summary>
        public string? ProductId { get; set; }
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
