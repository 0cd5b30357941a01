using Allanor.WaveManager.Communication.Services.InterServices;

namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.DeploymentServices;

/// <summary>
/// Every implementation must also implement the base operational-service contract and receive
/// inter-service signals, so one registered instance serves both the worker's operational loop and
/// cross-service notifications.
/// </summary>
public interface IDeploymentService: IOperationalService, IInterServiceSignalListener
{
    /// <summary>
    /// Handles notification that a deployment is updated.
    /// </summary>
    void HandleDeploymentChanges();
    
    /// <summary>
    /// Handles notification that configuration evaluation for a specific product finished.
    /// Re-checks for configuration status of deployed displays of this product.
    /// </summary>
    /// <param name="productId">Id of the product model.</param>
    /// <param name="productFirmwareVersion">Firmware version used in the context where the evaluation occured.</param>
    /// <param name="productConfigurationTemplateHash">Hash of the configuration used to evaluate the model settings.</param>
    void HandleProductConfigurationChanges(string productId, string productFirmwareVersion, string productConfigurationTemplateHash);

    /// <summary>
    /// Handles notification that an update process must be interrupted.
    /// </summary>
    /// <param name="request">Request data.</param>
    void HandleUpdateTermination(DeploymentUpdateTerminationData request);
}
