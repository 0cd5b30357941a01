/*
 * Asks one product to resolve a host, together with an EDnsRegisterCode value taken from the MQTT
 * data enums.
 */
using Allanor.WaveManager.MqttData.Enums;

namespace Allanor.WaveManager.Communication.Data.InterServiceRequests;

public class RunDnsTestInterServiceRequest
{
    public string? ProductId { get; set; }
    public string? Host { get; set; }
    public EDnsRegisterCode Code { get; set; }
}
