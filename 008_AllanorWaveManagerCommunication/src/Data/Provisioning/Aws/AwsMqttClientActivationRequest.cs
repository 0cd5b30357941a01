/*
 * Asks to activate one MQTT client by its id.
 */
namespace Allanor.WaveManager.Communication.Data.Provisioning.Aws;

public class AwsMqttClientActivationRequest
{
    public string? Id { get; set; }
}
