namespace Allanor.WaveManager.Shared.DTO.Groups;

using Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;

/// <summary>
/// Class that represents the group assignment's deployment update.
/// </summary>
public class GroupDeploymentUpdateDTO
{
    /// <summary>
    /// Get/set the unique id.
    /// </summary>
    public string GroupAssignmentId { get; set; }

    /// <summary>
    /// Get/set a boolean true if the customization needs to be updated.
    /// </summary>
    public bool? IsCustomizationUpdated { get; set; }

    /// <summary>
    /// Get/set the customization data.
    /// </summary>
    public CustomizationUpdateRequestDTO? CustomizationData { get; set; }

    /// <summary>
    /// Get/set the customization version.
    /// </summary>
    public string? CustomizationVersion { get; set; }
}
