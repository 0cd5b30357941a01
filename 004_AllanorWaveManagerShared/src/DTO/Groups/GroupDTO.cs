namespace Allanor.WaveManager.Shared.DTO.Groups;

using Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;
using Allanor.WaveManager.Shared.Enums;

/// <summary>
/// Class that represents a group.
/// </summary>
public class GroupDTO
{
    /// <summary>
    /// Get/set the group's id.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Get/set the group's name.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Get/set the description.
    /// </summary>
    public string? Description { get; set; }

    /// <summary>
    /// Get/set the group's creation date and time.
    /// </summary>
    public DateTime CreationDateTime_Utc { get; set; }

    /// <summary>
    /// Get/set the parent id.
    /// </summary>
    public int? ParentId { get; set; }

    /// <summary>
    /// Get/set the firmware id.
    /// </summary>
    public int? FirmwareId { get; set; }

    /// <summary>
    /// Get/set the firmware name.
    /// </summary>
    public string FirmwareName { get; set; }

    /// <summary>
    /// Get/set the reference configuration template id.
    /// </summary>
    public int? ReferenceConfigurationTemplateId { get; set; }

    /// <summary>
    /// Get/set the reference configuration template name.
    /// </summary>
    public string ReferenceConfigurationTemplateName { get; set; }
}
