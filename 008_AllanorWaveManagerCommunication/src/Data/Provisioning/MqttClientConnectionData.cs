/*
 * Bundles an MQTT client's id and endpoint with certificate status, PEM certificate, root CA, key
 * pair, username and password; only the status is non-nullable.
 */
namespace Allanor.WaveManager.Communication.Data.Provisioning;

public class MqttClientConnectionData
{
    public string? Id { get; set; }

    public string? EndpointAddress { get; set; }
    
    public EMqttCertificateSatus CertificateStatus { get; set; }

    public string? CertificatePem { get; set; }
    public string? RootCa { get; set; }
    public string? PrivateKey { get; set; }
    public string? PublicKey { get; set; }

    public string? Username { get; set; }
    public string? Password { get; set; }
}
