namespace Allanor.WaveManager.Shared.DTO.Licenses;

/// <summary>
/// The class defines the multiple licences activation request.
/// </summary>
public class ActivateMultipleProductLicensesRequestDTO
{
    /// <summary>
    /// Get/set the request.
    /// </summary>
    public ActivateProductLicenseRequestDTO[] Requests { get; set; }
}
