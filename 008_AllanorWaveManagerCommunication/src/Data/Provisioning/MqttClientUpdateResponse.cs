/*
 * Result of one client update: id, success flag and error message.
 */
namespace Allanor.WaveManager.Communication.Data.Provisioning;

public class MqttClientUpdateResponse
{
    public string? Id { get; set; }
    public bool IsUpdated { get; set; }
    public string? ErrorMessage { get; set; }
}
