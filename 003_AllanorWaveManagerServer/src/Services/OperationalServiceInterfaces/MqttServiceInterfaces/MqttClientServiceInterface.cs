/*
 * Asks the worker service bound to an application context whether its MQTT client is connected, by
 * a GET to {endpoint}/api/MqttClientService/MqttConnectionState. A missing answer is reported as
 * disconnected, so the caller always gets a state object. Initialize, Start and Stop only log.
 */
using Allanor.WaveManager.Communication.Data.InterServiceSignals;
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Data.Operational.Mqtt;
using Allanor.WaveManager.Shared.Extensions;
using System.Text.Json;

namespace Allanor.WaveManager.Server.Services.OperationalServiceInterfaces.MqttServiceInterfaces
{
    public class MqttClientServiceInterface : IMqttClientServiceInterface
    {
        private readonly ILogger<MqttClientServiceInterface> _logger;
        private readonly HttpClient _httpClient;
        private readonly IInterServiceSignalClient _interServiceSignalClient;

        public MqttClientServiceInterface(ILogger<MqttClientServiceInterface> logger, IHttpClientFactory httpClientFactory, IInterServiceSignalClient interServiceSignalClient)
        {
            _logger = logger;
            _httpClient = httpClientFactory.CreateClient();
            _interServiceSignalClient = interServiceSignalClient;
        }

        public int InitializationOrder => 2;
        /// <summary>
        /// Name is a fixed string rather than nameof, so it differs from the class name.
        /// </summary>
        public string Name => "MqttServiceInterface";
        public static string API_URL => "api/MqttClientService";

        public void Initialize()
        {
            _logger.LogDebug("Initialize MqttClientServiceInterface");
        }

        public void Start()
        {
            _logger.LogDebug("Initialize MqttClientServiceInterface");
        }

        public void Stop()
        {
            _logger.LogDebug("Initialize MqttClientServiceInterface");
        }

        public string GetApiUrl()
        {
            return MqttClientServiceInterface.API_URL;
        }
        public async Task<MqttConnectionState> GetMqttConnectionStateAsync(ApplicationContext applicationContext)
        {
            _logger.LogDebug("MqttClientServiceInterface : Mqtt Connection State");

            // The generic helper deserializes the JSON body straight into a MqttConnectionState,
            // and its result may be null.
            var response = await _httpClient.GetFromJsonSafeAsync<MqttConnectionState>(
                applicationContext.AssociatedWorkerServiceEndpointUrl + "/" +
                GetApiUrl() + "/MqttConnectionState");

            // Any null result is treated as "not connected" instead of passing null to the caller.
            if (response is null)
            {
                response = new MqttConnectionState() { IsConnected = false };
            }

            return response;
        }
    }
}
