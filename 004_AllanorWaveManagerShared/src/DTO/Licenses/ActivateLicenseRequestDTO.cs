namespace Allanor.WaveManager.Shared.DTO.Licenses;

/// <summary>
/// The class defines a license activation request.
/// </summary>
public class ActivateLicenseRequestDTO
{
    /// <summary>
    /// Get/set the activation code.
    /// </summary>
    public string Code { get; set; }
}
