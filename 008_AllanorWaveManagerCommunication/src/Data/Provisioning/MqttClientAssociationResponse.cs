/*
 * Result for one client association: id, serial number, optional code, UTC free-service expiry,
 * certificate status, association and pre-association eligibility flags, and an error message.
 */
namespace Allanor.WaveManager.Communication.Data.Provisioning;

public class MqttClientAssociationResponse
{
    public string? Id { get; set; }
    public string? SerialNumber { get; set; }
    public int? Code { get; set; }
    public DateTime FreeServiceExpirationDatetime_Utc { get; set; }
    public EMqttCertificateSatus CertificateStatus { get; set; }
    public bool IsAssociated { get; set; }
    public bool IsEligibleForPreAssociation { get; set; }
    public string? ErrorMessage { get; set; }
}
