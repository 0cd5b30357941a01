/*
 * Pairs license data with a user name for a license activation call; both may be null.
 */
namespace Allanor.WaveManager.Communication.Data.InterServiceRequests;

public class ActivateLicenseInterServiceRequest
{
    public string? LicenseData { get; set; }
    public string? UserName { get; set; }
}
