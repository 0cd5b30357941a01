/*
 * Holds one row of a group assignment list as plain settable properties with no logic. The row
 * covers the target (a product by default) and a selection flag. It also carries identifying
 * details such as serial number, hostname and firmware version. The remaining fields hold
 * deployment state and scheduled times, the template id, and the customization request data with
 * its version.
 */
using Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Client.Components.GroupComponents.ViewModels;

public class GroupAssignmentVM
{
    public string Id { get; set; } = null!;
    public bool IsSelected { get; set; } = false;
    public EGroupAssignmentTargetType TargetType { get; set; } = EGroupAssignmentTargetType.Product;

    public string? SerialNumber { get; set; }

    public string? Hostname { get; set; }

    public string? ProductId { get; set; }
    
    public string? FirmwareVersion { get; set; }

    public string StateDetails { get; set; } = string.Empty;

    public DateTime? AssignmentDateTime_Utc { get; set; }

    /// <summary>
    /// The null-forgiving initializer on a nullable int simply leaves the value null.
    /// </summary>
    public int? ReferenceConfigurationTemplateId { get; set; } = null!;

    public bool IsCustomizationUpdated { get; set; } = false;
    
    public CustomizationUpdateRequestDTO CustomizationData { get; set; } = null!;
    
    public string? CustomizationVersion { get; set; }

    public EDeploymentState? DeploymentState { get; set; }

    public DateTime? ScheduledDeploymentDateTime_Utc { get; set; }
}
