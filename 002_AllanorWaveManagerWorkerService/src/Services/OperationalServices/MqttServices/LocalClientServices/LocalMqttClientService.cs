/*
 * Supplies the connect step for the base client service. It connects to a broker on localhost port
 * 443 with the client id from the client manager, subscribes to a status wildcard and, on its
 * first successful connection, attaches a handler that logs every received message. Failures are
 * logged and end the attempt, leaving retries to the base timer.
 */
namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.MqttServices.LocalClientServices;

using Allanor.WaveManager.Communication.Services.ClientManagerServices;
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices;
using MQTTnet;
using System.Net.Sockets;
using System.Text;

public class LocalMqttClientService : BaseMqttClientService
{
    /// <summary>
    /// Guards against attaching the logging handler again on each reconnect, which would duplicate
    /// every log line.
    /// </summary>
    private bool _isMessageLoggingHandlerRegistered;

    public LocalMqttClientService(ILogger<LocalMqttClientService> logger, IClientManagerInterface clientManagerInterface, IInterServiceSignalClient interServiceSignalClient) : base(logger, clientManagerInterface, interServiceSignalClient)
    {
    }

    protected override async Task ConnectAsync()
    {
        // AddressFamily.Unspecified lets the host name resolve to either IPv4 or IPv6.
        var options = new MqttClientOptionsBuilder()
            .WithTcpServer("localhost", 443, AddressFamily.Unspecified)
            .WithClientId(_clientManagerInterface.GetClientId()).Build();

        if (_mqttClient != null)
        {
            // Se connecte au serveur MQTT
            try
            {
                await _mqttClient.ConnectAsync(options);
            }
            catch (Exception ex)
            {
                _logger.LogError("Failed to connect to MQTT broker: " + ex.Message);
                // Returning here skips subscription and handler setup; the next timer tick in the
                // base class tries again.
                return;
            }

            // Souscrit aux topics de statut
            try
            {
                if (_mqttClient.IsConnected)
                {
                    _logger.LogInformation("Le client MQTT est connecté.");
                    // The "#" wildcard receives every topic below status/simo/, at QoS AtMostOnce,
                    // alongside the topics the base class subscribes on connect.
                    await _mqttClient.SubscribeAsync("status/simo/#", MQTTnet.Protocol.MqttQualityOfServiceLevel.AtMostOnce);
                }
                else
                {
                    _logger.LogError("Failed to subscribe to topic: The MQTT client is disconnected.");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Failed to subscribe to topic: " + ex.Message);
                return;
            }

            if (!_isMessageLoggingHandlerRegistered)
            {
                _isMessageLoggingHandlerRegistered = true;

                _mqttClient.ApplicationMessageReceivedAsync += async delegate (MqttApplicationMessageReceivedEventArgs e)
                {
                    var message = e.ApplicationMessage;
                    // Runs for every message on any subscribed topic, including ones also routed
                    // to consumers, and logs the full payload at information level.
                    _logger.LogInformation("Message received on topic " + message.Topic + " with payload " + System.Text.Encoding.UTF8.GetString(message.Payload));
                    await Task.Yield();

                    return;
                };
            }
        }
        else
        {
            _logger.LogError("Failed to create MQTT client.");
        }
    }
}
