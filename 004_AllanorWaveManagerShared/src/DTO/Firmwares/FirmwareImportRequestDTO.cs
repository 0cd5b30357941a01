namespace Allanor.WaveManager.Shared.DTO.Firmwares;

/// <summary>
/// Class that represents a request for a firmware import action.
/// </summary>
public class FirmwareImportRequestDTO
{
    /// <summary>
    /// Get/set the user defined name.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Get/set the user defined description.
    /// </summary>
    public string? Description { get; set; }
}
