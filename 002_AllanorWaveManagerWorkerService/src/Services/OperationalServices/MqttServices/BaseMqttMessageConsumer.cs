/*
 * Base for MQTT consumers that map topic prefixes to payload handlers. Subclasses fill the map
 * (InitializeMqttTopics) and set _mqttClientService before RegisterMqttConsumer hands the prefixes
 * and per-client subscription filters to the client service, which later calls HandleMqttMessage
 * with the prefix it matched.
 */
namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.MqttServices;

using Allanor.WaveManager.Communication.Services.ClientManagerServices;

public abstract class BaseMqttMessageConsumer : IMqttMessageConsumer
{
    protected readonly ILogger _logger;
    protected readonly IClientManagerInterface _clientManagerInterface;
    protected IMqttClientService _mqttClientService;
    protected Dictionary<string, Action<string>> _mqqtMessageTopicPrefix2MessageHandlers = [];

    public BaseMqttMessageConsumer(
        ILogger logger,
        IClientManagerInterface clientManagerInterface)
    {
        _logger = logger;
        _clientManagerInterface = clientManagerInterface;
    }

    public void RegisterMqttConsumer()
    {
        // For prefix "cmd/" and client id "c1", the subscription filter becomes "cmd/c1/+", one
        // topic level below this client; incoming topics still start with "cmd/" and so route back
        // here.
        _mqttClientService.RegisterMqttMessageConsumer(
            this,
            _mqqtMessageTopicPrefix2MessageHandlers.Keys.ToList(),
            _mqqtMessageTopicPrefix2MessageHandlers.Keys.Select(key => key + _clientManagerInterface.GetClientId() + "/+").ToList());
    }

    public void HandleMqttMessage(string messageTopicPrefix, string messagePayload)
    {
        // The key is the prefix the client service matched, so this lookup fails only if the map
        // changed after registration.
        if (_mqqtMessageTopicPrefix2MessageHandlers.ContainsKey(messageTopicPrefix))
        {
            var handler = _mqqtMessageTopicPrefix2MessageHandlers[messageTopicPrefix];

            handler.Invoke(messagePayload);
        }
        else
        {
            _logger.LogError("MqttMessageConsumer unknown message topic prefix:: something is wrong !!! ");
        }
    }

    public abstract void InitializeMqttTopics();
}
