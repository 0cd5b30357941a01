namespace Allanor.WaveManager.Shared.DTO.Licenses;

/// <summary>
/// This class defines a license status.
/// </summary>
public class LicenseStatusDTO
{
    /// <summary>
    /// Get/set the unique id.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Get/set the available number.
    /// </summary>
    public int AvailableNumber { get; set; }

    /// <summary>
    /// Get/set the reserved number.
    /// </summary>
    public int ReservedNumber { get; set; }

    /// <summary>
    /// Get/set the used number.
    /// </summary>
    public int UsedNumber { get; set; }

    /// <summary>
    /// Get/set the last update date and time (UTC).
    /// </summary>
    public DateTime LastUpdateDateTime_Utc { get; set; }

    /// <summary>
    /// Get/set the available number of paid licenses.
    /// </summary>
    public int AvailableNumberOfPaidLicense { get; set; }
}
