/*
 * Pairs a license code with an associated id for an activation request.
 */
namespace Allanor.WaveManager.Communication.Data.Licenses.Aws;

public class AwsLicenseActivationRequest
{
    public string? Code { get; set; }
    public string? AssociatedId { get; set; }
}
