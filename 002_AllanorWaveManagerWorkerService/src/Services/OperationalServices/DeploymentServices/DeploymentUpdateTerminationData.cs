/*
 * A plain data holder for one deployment update's outcome: three nullable strings and a success
 * flag, all freely settable, with no logic.
 */
namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.DeploymentServices
{
    /// <summary>
    /// Stores deployment update termination data
    /// </summary>
    public class DeploymentUpdateTerminationData
    {
        public string? GroupAssignmentId { get; set; }
        public string? DeployedFirmwareVersion { get; set; }
        public string? DeployedCustomizedConfigurationHash { get; set; }
        /// <summary>
        /// Defaults to false, so an instance whose flag is never set reads as unsuccessful.
        /// </summary>
        public bool IsSuccess { get; set; }
    }
}
