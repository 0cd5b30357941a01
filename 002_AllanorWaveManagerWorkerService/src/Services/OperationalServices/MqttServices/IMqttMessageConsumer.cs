/*
 * Declares the callback that receives a message's topic prefix and payload.
 */
namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.MqttServices
{
    public interface IMqttMessageConsumer
    {
        void HandleMqttMessage (string messageTopicPrefix, string messagePayload);
    }
}
