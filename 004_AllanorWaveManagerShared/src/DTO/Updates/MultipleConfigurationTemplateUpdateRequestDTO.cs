using Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;

namespace Allanor.WaveManager.Shared.DTO.Updates;

/// <summary>
/// Class defining a set of updates to apply with customization files based on same reference configuration file.
/// </summary>
public class MultipleConfigurationTemplateUpdateRequestDTO
{
    /// <summary>
    /// Configuration file id from which the template configuration is to be created.
    /// </summary>
    public required int ReferenceConfigurationId { get; set; }
    /// <summary>
    /// Customization applied for each product identifier
    /// </summary>
    public required Dictionary<string, CustomizationUpdateRequestDTO> ProductId2CustomizationDatas { get; set; }
    /// <summary>
    /// Applied configuration update prediction date. The default date is now in UTC timezone.
    /// In case the date is past, the update is performed immediatly.
    /// </summary>
    public DateTime? PredictedDateTime_Utc { get; set; }
}
