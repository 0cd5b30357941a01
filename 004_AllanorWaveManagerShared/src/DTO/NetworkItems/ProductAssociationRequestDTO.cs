namespace Allanor.WaveManager.Shared.DTO.NetworkItems;

using Allanor.WaveManager.Shared.DTO.Licenses;
using Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;

/// <summary>
/// Class that defines a product association request.
/// </summary>
public class ProductAssociationRequestDTO
{
    /// <summary>
    /// Get/set the serial number.
    /// </summary>
    public string SerialNumber { get; set; }

    /// <summary>
    /// Get/set the group id.
    /// </summary>
    public int? GroupId { get; set; }

    /// <summary>
    /// Get/set the customization data, may be null if the product doesn't supports data configuration.
    /// </summary>
    public CustomizationUpdateRequestDTO? CustomizationData { get; set; }

    /// <summary>
    /// Get/set the customization version, may be null if the product doesn't supports data configuration.
    /// </summary>
    public string? CustomizationVersion { get; set; }

    /// <summary>
    /// Get/set the optional license request.
    /// </summary>
    public LicenseRequestDTO? LicenseRequest { get; set; }
}
