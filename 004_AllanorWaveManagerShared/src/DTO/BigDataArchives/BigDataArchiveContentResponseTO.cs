using Allanor.WaveManager.Shared.Operational.BigDataArchives;
using System;
using System.Collections.Generic;

namespace Allanor.WaveManager.Shared.DTO.BigDataArchives
{
    /// <summary>
    /// One page of archive content. TDataType must be a reference type. Chunks, Content and the
    /// page number stay null unless set.
    /// </summary>
    public class BigDataArchiveContentResponseTO<TDataType> where TDataType: class
    {
        /// <summary>
        /// Big data archive id.
        /// </summary>
        public int ArchiveId { get; set; }
        /// <summary>
        /// Observability vector chunks.
        /// </summary>
        public List<BidDataArchiveChunk> Chunks { get; set; }
        /// <summary>
        /// Observability vector content.
        /// </summary>
        public List<TDataType> Content { get;  set; }
        /// <summary>
        /// Observability vector page number.
        /// </summary>
        public int? ArchiveContentPage { get; set; }
        /// <summary>
        /// Optional time window of the returned content. Null when not set.
        /// </summary>
        public DateTime? FromDateTime_Utc { get; set; }
        public DateTime? ToDateTime_Utc { get; set; }
    }
}
