/*
 * Holds a local archive's UTC time range, description and chunk list. It also carries optional
 * caller-supplied delegates that return all records, an indexed page keyed by a record's date, or
 * one chunk's records by string key.
 */
using Allanor.WaveManager.Shared.DTO.Indexed;
using Allanor.WaveManager.Shared.Operational.BigDataArchives;

namespace Allanor.WaveManager.Client.Components.BigDataArchiveComponents.ViewModels;

public class LocalBigDataArchiveVM<TLocalDataType> where TLocalDataType : class
{
    public DateTime CreationDateTime_Utc { get; set; }
    public DateTime FromDateTime_Utc { get; set; }
    public DateTime ToDateTime_Utc { get; set; }
    public string? Description { get; set; }
    public int TotalCount
    {
        get
        {
            // Recomputed on every read, so Chunks must be assigned first; chunks of 100 and 50
            // give 150.
            return Chunks.Select(c => c.Count).Sum();
        }
    }

    public List<BidDataArchiveChunk> Chunks { get; set; } = null!;
    public Func<List<TLocalDataType>>? GetAllData { get; set;}
    public Func<IndexedContentRequestDTO, Func<TLocalDataType, DateTime>, IndexedContentResponseDTO<TLocalDataType>>? GetIndexedData { get; set; }
    public Func<string, List<TLocalDataType>>? LoadChunkDataMethod { get; set; }

}
