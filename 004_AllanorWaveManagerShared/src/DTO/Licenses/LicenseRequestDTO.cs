namespace Allanor.WaveManager.Shared.DTO.Licenses;

using Allanor.WaveManager.Shared.Enums;

/// <summary>
/// Class that defines a license request.
/// </summary>
public class LicenseRequestDTO
{
    /// <summary>
    /// Get/set the requested license level.
    /// </summary>
    public ELicenseLevel Level { get; set; }

    /// <summary>
    /// Get/set the duration in months.
    /// </summary>
    public int DurationMonths { get; set; }

    /// <summary>
    /// Get/set the automatic renewal state.
    /// </summary>
    public EState AutomaticRenewalState { get; set; }
}
