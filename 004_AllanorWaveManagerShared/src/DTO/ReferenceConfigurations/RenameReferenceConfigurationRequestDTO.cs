using System.ComponentModel.DataAnnotations;

namespace Allanor.WaveManager.Shared.DTO.ReferenceConfigurations;

/// <summary>
/// Request DTO for renaming a reference configuration file
/// </summary>
public class RenameReferenceConfigurationRequestDTO
{
    // ============================================================
    // Configuration ID
    // ============================================================
    
    /// <summary>
    /// Database ID of the reference configuration to rename
    /// </summary>
    [Required]
    [Range(1, int.MaxValue, ErrorMessage = "Reference configuration ID must be positive")]
    public int ReferenceConfigurationId { get; set; }

    // ============================================================
    // New Description
    // ============================================================
    
    /// <summary>
    /// New description for the reference configuration
    /// </summary>
    [Required]
    [StringLength(255, MinimumLength = 1, ErrorMessage = "Description must be between 1 and 255 characters")]
    public string NewDescription { get; set; } = string.Empty;
}
