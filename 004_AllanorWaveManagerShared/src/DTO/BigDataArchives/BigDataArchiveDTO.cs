using Allanor.WaveManager.Shared.Enums;
using System;

namespace Allanor.WaveManager.Shared.DTO.BigDataArchives
{
    /// <summary>
    /// Observability vector service descriptor.
    /// </summary>
    public class BigDataArchiveDTO
    {
        /// <summary>
        /// Big data archive id.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Data type.
        /// </summary>
        public EBigDataType DataType { get; set; }
        /// <summary>
        /// Vector size.
        /// </summary>
        public long FileSize_B { get; set; }
        /// <summary>
        /// Date of archive creation.
        /// </summary>
        public DateTime CreationDateTime_Utc { get; set; }
        /// <summary>
        /// From date. Initial observation period.
        /// </summary>
        public DateTime FromDateTime_Utc { get; set; }
        /// <summary>
        /// To date. End of observation period.
        /// </summary>
        public DateTime ToDateTime_Utc { get; set; }

        /// <summary>
        /// Related product id (optional). Set if concerns a unique object.
        /// </summary>
        public int? ProductItemId { get; set; }
        /// <summary>
        /// Related product id (optional). Set if concerns a unique object.
        /// </summary>
        public string ProductId { get; set; }
    }
}
