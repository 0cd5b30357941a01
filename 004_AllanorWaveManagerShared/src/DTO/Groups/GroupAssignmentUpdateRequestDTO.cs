namespace Allanor.WaveManager.Shared.DTO.Groups;

/// <summary>
/// Class that represents a request for multiple group assignment uodate.
/// </summary>
public class GroupAssignmentUpdateRequestDTO
{
    /// <summary>
    /// Get/set the group id.
    /// </summary>
    public int GroupId { get; set; }

    /// <summary>
    /// Get/set the group's assignments.
    /// </summary>
    public GroupAssignmentUpdateDTO[] GroupAssignments { get; set; }
}
