namespace Allanor.WaveManager.Shared.DTO.Licenses;

using Allanor.WaveManager.Shared.Enums;

/// <summary>
/// Class that defines a product license.
/// </summary>
public class ProductLicenseDTO
{
    /// <summary>
    /// Get/set the unique id.
    /// </summary>
    public string Id { get; set; }

    /// <summary>
    /// Get/set the license level.
    /// </summary>
    public ELicenseLevel Level { get; set; }

    /// <summary>
    /// Get/set the expiration date and time (UTC).
    /// </summary>
    public DateTime ExpirationDateTime_Utc { get; set; }

    /// <summary>
    /// Get/set the reserved number.
    /// </summary>
    public int ReservedNumber { get; set; }

    /// <summary>
    /// Get/set the automatic renewal state.
    /// </summary>
    public bool IsAutomaticRenewalEnabled { get; set; }

    /// <summary>
    /// Get/set the waiting level if a request if pending.
    /// </summary>
    public ELicenseLevel? WaitingLevel { get; set; }
}
