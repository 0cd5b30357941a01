/*
 * Association reply: the batch holds the associated id and one item per client. Each item adds an
 * id, serial number, optional code, UTC free-service expiry and certificate status, and both
 * levels inherit StatusCode and Message.
 */
namespace Allanor.WaveManager.Communication.Data.Provisioning.Aws;

public class AwsMqttClientItemAssociationResponse : BaseAwsMqttClientProvisioningResponse
{
    public string? Id { get; set; }
    public string? SerialNumber { get; set; }
    public int? Code { get; set; }
    public string? AssociatedId { get; set; }
    public DateTime FreeServiceExpirationDatetime_UTC { get; set; }
    public EMqttCertificateSatus CertificateStatus { get; set; }
}

public class AwsMqttClientAssociationResponse : BaseAwsMqttClientProvisioningResponse
{
    public string? AssociatedId { get; set; }
    public List<AwsMqttClientItemAssociationResponse>? AssociationResponses { get; set; }
}
