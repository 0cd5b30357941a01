/*
 * One chunk's entry in archive metadata: its zip entry name, its time span and the range of global
 * item indexes it holds.
 */
using System.Text.Json.Serialization;

namespace Allanor.WaveManager.Shared.Operational.BigDataArchives
{
    public class BidDataArchiveChunk
    {
        public int Index { get; set; }
        public string FileName => $"chunk_{Index}.json";
        public DateTime FromDateTime_Utc { get; set; }
        public DateTime ToDateTime_Utc { get; set; }
        public int Count { get; set; }
        public int StartIndex { get; set; }
        /// <summary>
        /// Inclusive last global index, e.g. StartIndex 1000 with Count 1000 gives 1999; left out
        /// of JSON, so it is always recomputed.
        /// </summary>
        [JsonIgnore]
        public int EndIndex => StartIndex + Count - 1;
    }
}
