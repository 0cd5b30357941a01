using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Shared.DTO.Records
{
    /// <summary>
    /// Archive filter. A null ProductId or ProductItemId widens the scope, and null dates leave
    /// that bound open.
    /// </summary>
    public class FilteredBigDataArchiveRequestDTO
    {
        #region Properties

        /// <summary>
        /// Big data chart type requested to be archived
        /// </summary>
        public EBigDataType DataType { get; set; }
        /// <summary>
        /// Product (WAVE) unique identifier (empty if all devices)
        /// </summary>
        public string? ProductId { get; set; }
        /// <summary>
        /// Product (WAVE) item (label, fixed ethernet, external sensor, etc.) unique identifier (empty if not relevant)
        /// </summary>
        public int? ProductItemId { get; set; }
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
