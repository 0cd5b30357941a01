namespace Allanor.WaveManager.Shared.DTO.Licenses;

/// <summary>
/// Class that represents a license that has been exported from the license server to a local server.
/// </summary>
public class ActivatedLicenseDTO
{
    /// <summary>
    /// Get/set the unique identifier.
    /// </summary>
    public string Id { get; set; }

    /// <summary>
    /// Get/set the number.
    /// </summary>
    public int Number { get; set; }

    /// <summary>
    /// Get/set the activation date and time (UTC).
    /// </summary>
    public DateTime ActivationDateTime_Utc { get; set; }
}
