/*
 * Adds a StatusInterval to the list of client ids in an update request.
 */
namespace Allanor.WaveManager.Communication.Data.Provisioning.Aws;

public class AwsMqttClientCertificateActivationRequest : AwsMqttClientUpdateRequest
{
    public int StatusInterval { get; set; }
}
