namespace Allanor.WaveManager.Shared.DTO.Firmwares;

/// <summary>
/// Class that represents a request for a firmware info update.
/// </summary>
public class FirmwareInfoUpdateRequestDTO
{
    /// <summary>
    /// Get/set the unique id.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Get/set the user defined name.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Get/set the user defined description.
    /// </summary>
    public string? Description { get; set; }
}
