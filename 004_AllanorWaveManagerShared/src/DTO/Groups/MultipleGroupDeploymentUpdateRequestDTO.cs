namespace Allanor.WaveManager.Shared.DTO.Groups;

/// <summary>
/// Class that represents a request for multiple group deployment updates.
/// </summary>
public class MultipleGroupDeploymentUpdateRequestDTO
{
    /// <summary>
    /// Get/set the deployment update's requests.
    /// </summary>
    public GroupDeploymentUpdateDTO[] DeploymentDatas { get; set; }

    /// <summary>
    /// Get/set the scheduled deployment date and time.
    /// </summary>
    public DateTime? ScheduledDeploymentDateTime_Utc { get; set; }
}
