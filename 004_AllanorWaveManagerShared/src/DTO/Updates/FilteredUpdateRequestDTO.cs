namespace Allanor.WaveManager.Shared.DTO.Updates;

/// <summary>
/// Class defining a specific to apply to the product only available after filters analysis.
/// </summary>
public class FilteredUpdateRequestDTO
{
    /// <summary>
    /// Id of the product to apply the update.
    /// </summary>
    public required string ProductId { get; set; }
}
