namespace Allanor.WaveManager.Shared.DTO.Licenses;

using Allanor.WaveManager.Shared.Enums;

/// <summary>
/// The class defines the request for product license activation.
/// </summary>
public class ActivateProductLicenseRequestDTO
{
    /// <summary>
    /// Get/set the unique id (serial number).
    /// </summary>
    public string ProductId { get; set; }

    /// <summary>
    /// Get/set the level.
    /// </summary>
    public ELicenseLevel LicenseLevel { get; set; }

    /// <summary>
    /// Get/set the duration in months.
    /// </summary>
    public int DurationMonths { get; set; }

    /// <summary>
    /// Get/set a boolean true if automatic renewal is enabled.
    /// </summary>
    public bool IsAutomaticRenewalEnabled { get; set; }
}
