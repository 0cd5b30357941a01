/*
 * Declares the MQTT client service contract, adding to the operational-service and inter-service
 * HTTP interfaces an asynchronous read of the MQTT connection state.
 */
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Data.Operational.Mqtt;

namespace Allanor.WaveManager.Server.Services.OperationalServiceInterfaces.MqttServiceInterfaces
{
    public interface IMqttClientServiceInterface : IOperationalServiceInterface, IInterServiceHttpInterface
    {
        Task<MqttConnectionState> GetMqttConnectionStateAsync(ApplicationContext applicationContext);
    }
}
