/*
 * Reports the MQTT client's connection state over HTTP. A GET on
 * api/MqttClientService/MqttConnectionState asks the injected IMqttClientService whether it is
 * connected and wraps the answer in an MqttConnectionState.
 */
using Allanor.WaveManager.Data.Operational.Mqtt;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.MqttServices;
using Microsoft.AspNetCore.Mvc;

namespace Allanor.WaveManager.WorkerService.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class MqttClientServiceController : ControllerBase
    {
        private readonly IMqttClientService _mqttClientService;

        public MqttClientServiceController (IMqttClientService mqttClientService)
        {
            _mqttClientService = mqttClientService;
        }

        [HttpGet("MqttConnectionState")]
        public MqttConnectionState GetMqttConnectionState ()
        {
            // A new object is built on each request, so the reported state is read at call time
            // and never cached.
            return new()
            {
                IsConnected = _mqttClientService.IsConnected ()
            };
        }
    }
}
