namespace Allanor.WaveManager.Shared.DTO.Groups;

using Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;
using Allanor.WaveManager.Shared.Enums;

/// <summary>
/// Class that represents a group assignment.
/// </summary>
public class GroupAssignmentDTO
{
    /// <summary>
    /// Get/set the traget id.
    /// </summary>
    public string Id { get; set; }

    /// <summary>
    /// Get/set the target type.
    /// </summary>
    public EGroupAssignmentTargetType TargetType { get; set; }

    /// <summary>
    /// Get/set the group id.
    /// </summary>
    public int GroupId { get; set; }

    /// <summary>
    /// Get/set the assignment date and time.
    /// </summary>
    public DateTime AssignmentDateTime_Utc { get; set; }

    /// <summary>
    /// Get/set the customization data, may be null if the product doesn't support data configuration.
    /// </summary>
    public CustomizationUpdateRequestDTO? CustomizationData { get; set; }

    /// <summary>
    /// Get/set the customization version, may be null if the product doesn't support data configuration.
    /// </summary>
    public string? CustomizationVersion { get; set; }

    /// <summary>
    /// Get/set the deployment state.
    /// </summary>
    public EDeploymentState DeploymentState { get; set; }

    /// <summary>
    /// Get/set the scheduled deployment date and time
    /// </summary>
    public DateTime? ScheduledDeploymentDateTime_Utc { get; set; }
}
