/*
 * Declares the MQTT client: a connection check, publishing string payloads to topics, and consumer
 * registration by topic prefixes and exact topics.
 */
namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.MqttServices
{
    public interface IMqttClientService : IOperationalService
    {
        bool IsConnected ();

        void RegisterMqttMessageConsumer(IMqttMessageConsumer mqttMessageConsumer, List<string> mqttMessageTopicPrefixes, List<string> mqttMessageTopics);

        void Publish (string topic, string payload);
    }
}
