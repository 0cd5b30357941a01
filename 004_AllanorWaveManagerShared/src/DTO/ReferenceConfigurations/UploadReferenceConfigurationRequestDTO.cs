using System.ComponentModel.DataAnnotations;

namespace Allanor.WaveManager.Shared.DTO.ReferenceConfigurations;

/// <summary>
/// Request DTO for uploading a .ref.bs7 reference configuration file
/// </summary>
public class UploadReferenceConfigurationRequestDTO
{
    // ============================================================
    // Metadata
    // ============================================================
    
    /// <summary>
    /// Human-readable description for this configuration
    /// </summary>
    [Required]
    [StringLength(255, MinimumLength = 1, ErrorMessage = "Description must be between 1 and 255 characters")]
    public string Description { get; set; } = string.Empty;
    
    /// <summary>
    /// Product ID (mutually exclusive with ProductCode)
    /// Either ProductId or ProductCode must be provided
    /// </summary>
    [StringLength(150, ErrorMessage = "Product ID must be 150 characters or less")]
    public string? ProductId { get; set; }
    
    /// <summary>
    /// Product Code (mutually exclusive with ProductId)
    /// The server will look up the corresponding Product ID from the global product database
    /// Either ProductId or ProductCode must be provided
    /// </summary>
    [StringLength(255, ErrorMessage = "Product code must be 255 characters or less")]
    public string? ProductCode { get; set; }
}
