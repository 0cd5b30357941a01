/*
 * Declares the deployment service contract, combining the operational-service and inter-service
 * HTTP interfaces with one synchronous change handler that takes the application context.
 */
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data.Operational.Contexts;

namespace Allanor.WaveManager.Server.Services.OperationalServiceInterfaces.DeploymentServiceInterfaces
{
    public interface IDeploymentServiceInterface : IOperationalServiceInterface, IInterServiceHttpInterface
    {
        void HandleDeploymentChanges(ApplicationContext applicationContext);
    }
}
