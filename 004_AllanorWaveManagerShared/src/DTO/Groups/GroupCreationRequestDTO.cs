namespace Allanor.WaveManager.Shared.DTO.Groups;

/// <summary>
/// Class that represent a request object for the creation of a group.
/// </summary>
public class GroupCreationRequestDTO
{
    /// <summary>
    /// Get/set the new group's name.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Get/set the description.
    /// </summary>
    public string? Description { get; set; }

    /// <summary>
    /// Get/set the parent id.
    /// </summary>
    public int? ParentId { get; set; }

    /// <summary>
    /// Get/set the firmware id
    /// </summary>
    public int? FirmwareId { get; set; }

    /// <summary>
    /// Get/set the reference configuration template id.
    /// </summary>
    public int? ReferenceConfigurationTemplateId { get; set; }
}
