namespace Allanor.WaveManager.Shared.DTO.Firmwares;

/// <summary>
/// This class represents a firmware.
/// </summary>
public class FirmwareDTO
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

    /// <summary>
    /// Get/set the firmware's Id.
    /// </summary>
    public string FirmwareId { get; set; }

    /// <summary>
    /// Get/set the firmware's version
    /// </summary>
    public string Version { get; set; }

    /// <summary>
    /// Get/set the creation date and time (UTC). In iso 8601 format.
    /// </summary>
    public DateTime CreationDateTime_Utc { get; set; }
}
