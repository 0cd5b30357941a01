/*
 * Packs a metadata JSON document and per-chunk JSON lists into a single in-memory zip and reads
 * them back. Readers take the metadata from metadata.json first, then pick chunks by list, by time
 * overlap or by global index range, and deserialize only those entries. An indexed read resolves a
 * start index, either given directly or found from a date by scanning one chunk, widens it by a
 * margin, turns the range into a per-chunk skip/take plan and loads that plan. Each entry read
 * reopens the zip from the byte array, so nothing is cached between calls, and missing entries or
 * failed deserialization yield empty results.
 */
using Allanor.WaveManager.Shared.DTO.Indexed;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using System.IO.Compression;
using System.Text;

namespace Allanor.WaveManager.Shared.Operational.BigDataArchives
{
    public static class BigDataArchiveTools
    {
        public static int BIG_ARCHIVE_PRESIGNED_URL_EXPIRATION_S = 60;
        public const int MAX_BIG_DATA_ARCHIVE_CHUNK_SIZE = 1000;
        /// <summary>
        /// Entry name under which the metadata document is written and read; chunk entries are
        /// looked up by their chunk_{Index}.json names instead.
        /// </summary>
        public static string BIG_DATA_ARCHIVE_CONTENT_FILENAME = "metadata.json";

        /// <summary>
        /// Returns the stored metadata only when it deserializes and its DataType matches the
        /// requested one; otherwise a placeholder with DataType None, no chunks and an empty hash,
        /// so callers can test DataType instead of null.
        /// </summary>
        public static BigDataArchiveMetaData GetBigDataArchiveMetadataFromCompressedData(byte[] compressedDataArray, EBigDataType dataType)
        {
            var bigDataArchiveContent = ExtractCompressedBigDataArchiveContent(compressedDataArray);
            if (string.IsNullOrEmpty(bigDataArchiveContent) == false)
            {
                var (success, notificationsContainer, _) = bigDataArchiveContent.TryDeserialize<BigDataArchiveMetaData>();
                if (success &&
                    notificationsContainer.DataType == dataType)
                {
                    return notificationsContainer;
                }
            }

            return new()
            {
                DataType = EBigDataType.None,
                Chunks = [],
                Hash = string.Empty
            };
        }

        /// <summary>
        /// Reads every chunk listed in the metadata, in list order, and concatenates their items; a
        /// missing or unreadable chunk adds nothing.
        /// </summary>
        public static List<TDataType> GetBigDataArchiveContent<TDataType>(byte[] compressedDataArray, BigDataArchiveMetaData bigDataArchiveMetaData)
            where TDataType : class
        {
            var data = new List<TDataType>();

            foreach (var chunks in bigDataArchiveMetaData.Chunks)
            {
                data.AddRange(GetBigDataArchiveChunkContentFromCompressedData<TDataType>(compressedDataArray, chunks.FileName));
            }

            return data;
        }

        public static List<TDataType> GetTimeWindowBigDataArchiveContentFromCompressedData<TDataType>(
            byte[] compressedDataArray,
            BigDataArchiveMetaData? bigDataArchiveMetaData,
            DateTime fromDateTime_Utc,
            DateTime toDateTime_Utc)
            where TDataType : class
        {
            // Keeps chunks whose span overlaps the window, bounds included, and returns them
            // whole, so a chunk spanning 10:00 to 11:00 read with a window from 10:30 also yields
            // its items from before 10:30. Metadata must be non-null.
            var chunkFilenames = bigDataArchiveMetaData!.Chunks
                .Where(c =>
                    c.ToDateTime_Utc >= fromDateTime_Utc &&
                    c.FromDateTime_Utc <= toDateTime_Utc)
                .ToList();

            var data = new List<TDataType>();

            foreach (var chunk in chunkFilenames)
            {
                data.AddRange(GetBigDataArchiveChunkContentFromCompressedData<TDataType>(compressedDataArray, chunk.FileName));
            }

            return data;
        }

        public static IndexedContentResponseDTO<TDataType> GetIndexedBigDataArchiveContentFromCompressedData<TDataType>(
            byte[] compressedDataArray,
            BigDataArchiveMetaData? bigDataArchiveMetaData,
            IndexedContentRequestDTO request,
            Func<TDataType, DateTime>? startUtcDateTimeSelector = null)
            where TDataType : class
        {
            // An explicit StartIndex wins; a start date is used only when a selector is also
            // given, which costs reading one chunk; otherwise reading starts at 0.
            var startIndex = 0;
            if (request.StartIndex != null)
                startIndex = request.StartIndex.Value;
            else if (request.StartDateTime_Utc != null &&
                    startUtcDateTimeSelector != null)
                startIndex = GetStartIndexFromStartDateTime(compressedDataArray, bigDataArchiveMetaData!, request.StartDateTime_Utc.Value, startUtcDateTimeSelector);

            int totalCount = bigDataArchiveMetaData!.TotalCount;
            // A missing Count means the whole archive, and a missing MarginCount means no margin.
            int count = request.Count ?? totalCount;
            int margin = request.MarginCount ?? 0;

            // The margin is added on both sides but clipped at 0 in front: start 50, margin 10,
            // count 20 gives start 40, count 40, end 79, while start 5 gives start 0, count 35,
            // end 34.
            int margedStartIndex = Math.Max(startIndex - margin, 0);
            int marginedCount = startIndex - margedStartIndex + count + margin;
            int endIndex = margedStartIndex + marginedCount - 1;

            // Only chunks overlapping the widened range are passed on, so the plan never sees a
            // chunk lying wholly before its start index.
            var orderedChunks = bigDataArchiveMetaData.Chunks
                .Where(c =>
                    c.EndIndex >= margedStartIndex &&
                    c.StartIndex <= endIndex)
                .OrderBy(c => c.StartIndex)
                .ToList();

            var plan = BigDataArchiveTools.GetIndexedReadPlan(orderedChunks, margedStartIndex, marginedCount);

            // StartIndex keeps the unwidened start, so the requested first item sits at StartIndex
            // minus MargedStartIndex within Data; Data is shorter than asked when the range runs
            // past the last chunk.
            var response = new IndexedContentResponseDTO<TDataType>
            {
                TotalCount = totalCount,
                StartIndex = startIndex,
                MargedStartIndex = margedStartIndex,
                Data = BigDataArchiveTools.LoadIndexedData<TDataType>(compressedDataArray, plan)
            };

            return response;
        }

        /// <summary>
        /// Turns a global range into per-chunk skip and take counts, e.g. chunks 0–999 and
        /// 1000–1999 with start 950 and count 100 give chunk_0.json skip 950 take 50, then
        /// chunk_1.json skip 0 take 50.
        /// </summary>
        public static List<ChunkReadInstruction> GetIndexedReadPlan(
            IEnumerable<BidDataArchiveChunk> chunks,
            int startingIndex,
            int count)
        {
            var plan = new List<ChunkReadInstruction>();

            int remaining = count;
            int currentIndex = startingIndex;

            // Ascending start order is needed because currentIndex only moves forward.
            var ordered = chunks.OrderBy(c => c.StartIndex);

            foreach (var chunk in ordered)
            {
                if (remaining <= 0)
                    break;

                int chunkStart = chunk.StartIndex;
                int chunkEnd = chunk.EndIndex;

                // Determine the portion of the chunk that contributes

                int offsetInsideChunk = Math.Max(currentIndex - chunkStart, 0);
                // Counts items from the offset to the chunk's inclusive end; a chunk beginning
                // after currentIndex is read from its own start.
                int availableFromChunk = chunkEnd - (chunkStart + offsetInsideChunk) + 1;

                int toRead = Math.Min(remaining, availableFromChunk);

                plan.Add(new ChunkReadInstruction
                {
                    FileName = chunk.FileName,
                    Skip = offsetInsideChunk,   // relative to chunk
                    Take = toRead
                });

                // Advancing by what was read makes the next chunk's offset resolve to 0 when
                // chunks are contiguous.
                currentIndex += toRead;
                remaining -= toRead;
            }

            return plan;
        }

        /// <summary>
        /// Maps a start date to a global index; needs at least one chunk, since First and Last
        /// throw on an empty list.
        /// </summary>
        public static int GetStartIndexFromStartDateTime<TDataType>(
            byte[] compressedDataArray,
            BigDataArchiveMetaData bigDataArchiveMetaData,
            DateTime startDateTime_Utc,
            Func<TDataType, DateTime> startUtcDateTimeSelector) where TDataType : class
        {
            var chunks = bigDataArchiveMetaData.Chunks.OrderBy(c => c.FromDateTime_Utc).ToList();

            var targetChunk = chunks.FirstOrDefault(c =>
                startDateTime_Utc >= c.FromDateTime_Utc &&
                startDateTime_Utc <= c.ToDateTime_Utc);

            if (targetChunk == null)
            {
                // A date before every chunk maps to the first chunk's start, and one after every
                // chunk to the last item's index.
                if (startDateTime_Utc < chunks.First().FromDateTime_Utc)
                    return chunks.First().StartIndex;
                else if (startDateTime_Utc > chunks.Last().ToDateTime_Utc)
                    return chunks.Last().EndIndex;

                // A date falling in a gap between chunks maps to the start of the next chunk.
                var nextChunk = chunks.FirstOrDefault(c => c.FromDateTime_Utc > startDateTime_Utc);
                return nextChunk?.StartIndex ?? chunks.Last().EndIndex;
            }

            var chunkData = GetBigDataArchiveChunkContentFromCompressedData<TDataType>(compressedDataArray, targetChunk.FileName);

            // Counts the chunk's items earlier than the date, which is the position of the first
            // later item only if the chunk is in time order; e.g. StartIndex 2000 with three
            // earlier items gives 2003.
            int offset = chunkData.Count(d => startUtcDateTimeSelector(d) < startDateTime_Utc);

            return targetChunk.StartIndex + offset; // global index
        }

        /// <summary>
        /// One step of a read plan; Skip and Take count items within a single chunk file, not
        /// global indexes.
        /// </summary>
        public class ChunkReadInstruction
        {
            public string FileName { get; set; }
            public int Skip { get; set; }   // position inside chunk file
            public int Take { get; set; }   // number of items
        }

        /// <summary>
        /// Executes a plan in order, deserializing each named chunk in full before slicing it, so
        /// cost grows with chunk size rather than with Take.
        /// </summary>
        public static List<TDataType> LoadIndexedData<TDataType>(
            byte[] compressedDataArray,
            List<ChunkReadInstruction> instructions)
            where TDataType : class
        {
            var result = new List<TDataType>();

            foreach (var inst in instructions)
            {
                var chunkData = GetBigDataArchiveChunkContentFromCompressedData<TDataType>(compressedDataArray, inst.FileName);

                result.AddRange(chunkData.Skip(inst.Skip).Take(inst.Take));
            }

            return result;
        }

        /// <summary>
        /// Returns an empty list when the entry is missing, empty or fails to deserialize as a list
        /// of TDataType, so such failures only show up as missing items.
        /// </summary>
        public static List<TDataType> GetBigDataArchiveChunkContentFromCompressedData<TDataType>(byte[] compressedDataArray, string bigDataChunkFilename)
            where TDataType : class
        {
            var bigDataArchiveChunkContent = ExtractCompressedBigDataArchiveChunkContent(compressedDataArray, bigDataChunkFilename);
            if (string.IsNullOrEmpty(bigDataArchiveChunkContent) == false)
            {
                var (success, data, _) = bigDataArchiveChunkContent.TryDeserialize<List<TDataType>>();
                if (success)
                {
                    return data;
                }
            }

            return [];
        }

        /// <summary>
        /// Writes the metadata entry first, then one entry per dictionary pair with the key as
        /// entry name; readers look chunks up by FileName, so keys have to match
        /// chunk_{Index}.json.
        /// </summary>
        public static byte[] CreateAndGetCompressedBigDataArchive(
            string bigDataArchiveContent,
            Dictionary<string, string> bigDataArchiveChunkFilename2BigDataArchiveChunkContent)
        {
            using (var ms = new MemoryStream())
            {
                // leaveOpen true keeps the MemoryStream usable after the archive is disposed.
                using (var archive = new ZipArchive(ms, ZipArchiveMode.Create, true))
                {
                    // metadata
                    var entry = archive.CreateEntry(BigDataArchiveTools.BIG_DATA_ARCHIVE_CONTENT_FILENAME, CompressionLevel.Optimal);
                    using (var stream = entry.Open())
                    using (var writer = new StreamWriter(stream, Encoding.UTF8))
                    {
                        writer.Write(bigDataArchiveContent);
                        writer.Flush();
                    }

                    foreach (var kvp in bigDataArchiveChunkFilename2BigDataArchiveChunkContent)
                    {
                        var chunkEntry = archive.CreateEntry(kvp.Key, CompressionLevel.Optimal);
                        using (var stream = chunkEntry.Open())
                        using (var writer = new StreamWriter(stream, Encoding.UTF8))
                        {
                            writer.Write(kvp.Value);
                            writer.Flush();
                        }
                    }
                }

                // Copied only after the archive's using block ends, because ZipArchive writes the
                // central directory on dispose; copying earlier would give an incomplete zip.
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Opens the zip from the byte array on every call and reads the metadata entry as UTF-8
        /// text; an absent entry gives an empty string.
        /// </summary>
        public static string ExtractCompressedBigDataArchiveContent(byte[] compressedData)
        {
            using (var ms = new MemoryStream(compressedData))
            using (var archive = new ZipArchive(ms, ZipArchiveMode.Read))
            {
                var entry = archive.GetEntry(BIG_DATA_ARCHIVE_CONTENT_FILENAME);
                if (entry != null)
                {
                    using (var stream = entry.Open())
                    using (var reader = new StreamReader(stream, Encoding.UTF8))
                    {
                        var content = reader.ReadToEnd();
                        return content;
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Same as the metadata read but for a named chunk entry, so every chunk read repeats the
        /// zip parse.
        /// </summary>
        public static string ExtractCompressedBigDataArchiveChunkContent(byte[] compressedData, string bigArchiveChunkFilename)
        {
            using (var ms = new MemoryStream(compressedData))
            using (var archive = new ZipArchive(ms, ZipArchiveMode.Read))
            {
                var entry = archive.GetEntry(bigArchiveChunkFilename);
                if (entry != null)
                {
                    using (var stream = entry.Open())
                    using (var reader = new StreamReader(stream, Encoding.UTF8))
                    {
                        var content = reader.ReadToEnd();
                        return content;
                    }
                }
            }

            return string.Empty;
        }
    }
}
