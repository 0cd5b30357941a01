namespace Allanor.WaveManager.Shared.DTO.Groups;

using Allanor.WaveManager.Shared.Enums;

/// <summary>
/// Identifies one target by its id and type within a group assignment update.
/// </summary>
public class GroupAssignmentUpdateDTO
{
    /// <summary>
    /// Get/set the target id.
    /// </summary>
    public string Id { get; set; }

    /// <summary>
    /// Get/set the target type.
    /// </summary>
    public EGroupAssignmentTargetType TargetType { get; set; }
}
