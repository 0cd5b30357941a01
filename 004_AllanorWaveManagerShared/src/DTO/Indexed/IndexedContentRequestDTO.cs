namespace Allanor.WaveManager.Shared.DTO.Indexed;

/// <summary>
/// Represents an indexed content request.
/// </summary>
public class IndexedContentRequestDTO
{
    /// <summary>
    /// Get/set the start index.
    /// </summary>
    public int? StartIndex { get; set; }

    /// <summary>
    /// Get/set the start date and time (in UTC and in iso8601 format).
    /// </summary>
    public DateTime? StartDateTime_Utc { get; set; }

    /// <summary>
    /// Get/set the count.
    /// </summary>
    public int? Count { get; set; }

    /// <summary>
    /// Get/set the margin count.
    /// </summary>
    public int? MarginCount { get; set; }
}
