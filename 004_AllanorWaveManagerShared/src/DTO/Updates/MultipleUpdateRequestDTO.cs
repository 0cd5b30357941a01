namespace Allanor.WaveManager.Shared.DTO.Updates;

/// <summary>
/// Base class defining a set of updates to apply.
/// </summary>
public class MultipleUpdateRequestDTO
{
    /// <summary>
    /// Id of the products the update is to apply.
    /// </summary>
    public required string[] ProductIds { get; set; }
    /// <summary>
    /// Applied configuration update prediction date. The default date is now in UTC timezone.
    /// In case the date is past, the update is performed immediatly.
    /// </summary>
    public DateTime? PredictedDateTime_Utc { get; set; }
}
