/*
 * Result of one client disassociation: id, success flag and error message.
 */
namespace Allanor.WaveManager.Communication.Data.Provisioning;

public class MqttClientDisassociationResponse
{
    public string? Id { get; set; }
    public bool IsDisassociated { get; set; }
    public string? ErrorMessage { get; set; }
}
