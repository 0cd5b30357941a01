using Allanor.WaveManager.Shared.DTO.Indexed;

namespace Allanor.WaveManager.Shared.DTO.Logging
{
    /// <summary>
    /// Used to request a big data archive indexed content.
    /// </summary>
    public class BigDataArchiveIndexedContentRequestDTO : IndexedContentRequestDTO
    {
        /// <summary>
        /// Big data archive id.
        /// </summary>
        public int ArchiveId { get; set; }
    }
}
