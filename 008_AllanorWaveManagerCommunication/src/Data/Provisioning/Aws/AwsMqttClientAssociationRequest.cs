/*
 * Asks to associate a list of serial numbers with one associated id.
 */
namespace Allanor.WaveManager.Communication.Data.Provisioning.Aws;

public class AwsMqttClientAssociationRequest
{
    public string? AssociatedId { get; set; }
    public List<string>? SerialNumbers { get; set; }
}
