/*
 * Base request that names MQTT clients by a nullable list of ids.
 */
namespace Allanor.WaveManager.Communication.Data.Provisioning.Aws;

public class AwsMqttClientUpdateRequest
{
    public List<string>? Ids { get; set; }
}
