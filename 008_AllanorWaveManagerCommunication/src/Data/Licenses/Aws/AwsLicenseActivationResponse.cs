/*
 * Activation reply: a state code, a message, the license code, a token number, the associated id
 * and the UTC activation time.
 */
namespace Allanor.WaveManager.Communication.Data.Licenses.Aws;

public class AwsLicenseActivationResponse
{
    public EAwsLicenseActivationState StatusCode { get; set; }
    public string? Message { get; set; }
    public string? Code { get; set; }
    public int TokenNumber { get; set; }
    public string? AssociatedId { get; set; }
    public DateTime ActivationDateTime_UTC { get; set; }
}
