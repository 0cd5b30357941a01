/*
 * Receives an MQTT client's endpoint, certificate data and key pair in nested objects, and
 * flattens them into one MqttClientConnectionData.
 */
namespace Allanor.WaveManager.Communication.Data.Provisioning.Aws;

public class AwsMqttClientCertificatesData
{
    public EMqttCertificateSatus CertificateStatus { get; set; }

    public string? CertificatePem { get; set; }
    public string? RootCa { get; set; }
}

public class AwsMqttClientKeyPairData
{
    public string? PublicKey { get; set; }
    public string? PrivateKey { get; set; }
}

public class AwsMqttClientConnectionDataResponse : BaseAwsMqttClientProvisioningResponse
{
    public string? Id { get; set; }
    public string? EndpointAddress { get; set; }
    public AwsMqttClientCertificatesData? Certificates { get; set; }
    public AwsMqttClientKeyPairData? KeyPair { get; set; }

    /// <summary>
    /// A null Certificates gives status INACTIVE with null PEM and root CA, and a null KeyPair
    /// gives null keys. Username and Password are not set here.
    /// </summary>
    public MqttClientConnectionData GetAwsMqttClientConnectionData()
    {
        return new MqttClientConnectionData
        {
            Id = Id,
            EndpointAddress = EndpointAddress,
            CertificateStatus = Certificates?.CertificateStatus ?? EMqttCertificateSatus.INACTIVE,
            CertificatePem = Certificates?.CertificatePem,
            RootCa = Certificates?.RootCa,
            PrivateKey = KeyPair?.PrivateKey,
            PublicKey = KeyPair?.PublicKey
        };
    }
}
