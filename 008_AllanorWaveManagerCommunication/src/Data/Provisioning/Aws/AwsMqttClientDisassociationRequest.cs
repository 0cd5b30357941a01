/*
 * Adds an associated id to the list of client ids in an update request.
 */
namespace Allanor.WaveManager.Communication.Data.Provisioning.Aws;

public class AwsMqttClientDisassociationRequest : AwsMqttClientUpdateRequest
{
    public string? AssociatedId { get; set; }
}
