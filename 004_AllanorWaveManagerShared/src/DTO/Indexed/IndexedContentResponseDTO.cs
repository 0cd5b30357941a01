namespace Allanor.WaveManager.Shared.DTO.Indexed;

/// <summary>
/// Represents an indexed content response.
/// </summary>
public class IndexedContentResponseDTO<T> where T : class
{
    /// <summary>
    /// Get/set the total item count.
    /// </summary>
    public int TotalCount { get; set; }

    /// <summary>
    /// Get/set the start index (may differ from the initial one).
    /// </summary>
    public int StartIndex { get; set; }

    /// <summary>
    /// Get/set the marged start index.
    /// </summary>
    public int MargedStartIndex { get; set; }

    /// <summary>
    /// Get/set the data.
    /// </summary>
    public IEnumerable<T> Data { get; set; }

    /// <summary>
    /// Get the default value.
    /// </summary>
    /// <returns></returns>
    public static IndexedContentResponseDTO<T> GetDefaultValue()
    {
        return new IndexedContentResponseDTO<T>()
        {
            TotalCount = 0,
            Data = []
        };
    }

    /// <summary>
    /// Get the response according to the request and to the given datas.
    /// </summary>
    public static IndexedContentResponseDTO<T> GetIndexedContentResponse(IndexedContentRequestDTO request, IOrderedEnumerable<T> orderedItems, Func<T, DateTime> startUtcDateTimeSelector)
    {
        int startIndex = 0;

        // An explicit StartIndex wins over StartDateTime_Utc. With neither set, reading starts at
        // index 0.
        if (request.StartIndex != null)
        {
            startIndex = request.StartIndex.Value;
        }
        else if (request.StartDateTime_Utc != null)
        {
            // Counting the items strictly earlier than the requested time gives the index of the
            // first item at or after it. This holds only if orderedItems is sorted ascending by
            // the same selector.
            startIndex = orderedItems.Count(i => startUtcDateTimeSelector(i) < request.StartDateTime_Utc.Value);
        }

        // Get the total count of records.
        int totalCount = orderedItems.Count();

        // With no Count, the window covers every item.
        int count = request.Count ?? totalCount;

        // Example: StartIndex 10, Count 5, MarginCount 3 gives a marged start of 7 and a take of
        // 10 - 7 + 5 + 3 = 11, so items 7 to 17 are returned. Near the front, StartIndex 1 gives a
        // start of 0 and a take of 9.
        int marginCount = request.MarginCount ?? 0;

        // Deduce the margined start index.
        int margedStartIndex = Math.Max(startIndex - marginCount, 0);

        // Deduce the margined max index.
        int margedMaxIndex = startIndex - margedStartIndex + count + marginCount;

        // Deduce the returned data.
        IEnumerable<T> items = orderedItems
            .Skip(margedStartIndex)
            .Take(margedMaxIndex);

        // Data is a deferred Skip/Take query, so orderedItems is enumerated again each time Data
        // is read.
        return new IndexedContentResponseDTO<T>()
        {
            TotalCount = totalCount,
            StartIndex = startIndex,
            MargedStartIndex = margedStartIndex,
            Data = items
        };
    }
}
