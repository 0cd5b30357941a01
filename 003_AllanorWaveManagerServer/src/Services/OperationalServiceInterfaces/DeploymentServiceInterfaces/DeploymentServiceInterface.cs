/*
 * Publishes a deployment-changed signal for a client through the inter-service signal client.
 * HandleDeploymentChanges builds a default DeploymentUpdatedInterServiceSignal, uses its GetId
 * result as the message Id and serializes it as the payload. It then sends the message for the
 * context's AssociatedClientId. GetApiUrl returns API_URL, but no method here makes an HTTP call,
 * and the lifecycle methods just log.
 */
using Allanor.WaveManager.Communication.Data.InterServiceSignals;
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Server.Services.OperationalServiceInterfaces.AlarmServiceInterfaces;
using Allanor.WaveManager.Shared.Extensions;
using System.Text.Json;

namespace Allanor.WaveManager.Server.Services.OperationalServiceInterfaces.DeploymentServiceInterfaces
{
    public class DeploymentServiceInterface : IDeploymentServiceInterface
    {
        private readonly ILogger<AlarmServiceInterface> _logger;
        private readonly HttpClient _httpClient;
        private readonly IInterServiceSignalClient _interServiceSignalClient;

        public DeploymentServiceInterface(
            ILogger<AlarmServiceInterface> logger,
            IHttpClientFactory httpClientFactory,
            IInterServiceSignalClient interServiceSignalClient)
        {
            _logger = logger;
            _httpClient = httpClientFactory.CreateClient();
            _interServiceSignalClient = interServiceSignalClient;
        }

        public int InitializationOrder => 10;

        public string Name => "DeploymentServiceInterface";

        /// <summary>
        /// Returned by GetApiUrl; no request in this class is built from it.
        /// </summary>
        public static string API_URL => "api/DeploymentService";

        #region IOperationalServiceInterface

        public void Initialize()
        {
            _logger.LogDebug("DeploymentServiceInterface is initialized.");
        }

        public void Start()
        {
            _logger.LogDebug("DeploymentServiceInterface is started.");
        }

        public void Stop()
        {
            _logger.LogDebug("DeploymentServiceInterface is stopped.");
        }

        #region IInterServiceHttpInterface

        public string GetApiUrl()
        {
            return API_URL;
        }

        #endregion
        #endregion

        #region IDeploymentServiceInterface s

        /// <summary>
        /// Runs synchronously and returns nothing, and no result of Send is read, so any delivery
        /// outcome stays inside the signal client.
        /// </summary>
        public void HandleDeploymentChanges(ApplicationContext applicationContext)
        {
            _logger.LogDebug("DeploymentServiceInterface : Deployment data updated.");

            var deploymentUpdatedInterServiceSignal = new DeploymentUpdatedInterServiceSignal();
            // The same client id fills both the message's AssociatedClientId and Send's second
            // argument, so the two always match.
            _interServiceSignalClient.Send(
                new Communication.Data.InterServiceSignals.InterServiceSignalMessage()
                {
                    Id = deploymentUpdatedInterServiceSignal.GetId(),
                    Payload = JsonSerializer.Serialize(deploymentUpdatedInterServiceSignal),
                    AssociatedClientId = applicationContext.AssociatedClientId
                },
                applicationContext.AssociatedClientId
            );
        }

        #endregion
    }
}
