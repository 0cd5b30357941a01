/*
 * Describes a big data archive as stored in its metadata.json entry: data type, time span,
 * optional product identifiers, a hash and the chunk list that the reading tools walk.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Shared.Operational.BigDataArchives
{
    public class BigDataArchiveMetaData
    {
        public EBigDataType DataType { get; set; }
        public DateTime CreationDateTime_Utc { get; set; }
        public DateTime FromDateTime_Utc { get; set; }
        public DateTime ToDateTime_Utc { get; set; }
        public int? ProductItemId { get; set; }
        public string? ProductId { get; set; }
        public required string Hash { get; set; }
        /// <summary>
        /// Computed from the chunks on every access, so it cannot drift from them; an empty list
        /// gives 0.
        /// </summary>
        public int TotalCount => Chunks.Sum(c => c.Count);
        public required List<BidDataArchiveChunk> Chunks { get; set; }
    }
}
