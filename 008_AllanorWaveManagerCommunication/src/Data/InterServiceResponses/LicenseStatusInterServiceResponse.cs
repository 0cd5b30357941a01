/*
 * Returns a license status, whether it was updated, and an error message.
 */
using Allanor.WaveManager.Data.Models;

namespace Allanor.WaveManager.Communication.Data.InterServiceResponses;

public class LicenseStatusInterServiceResponse
{
    public LicenseStatus? LicenseStatus { get; set; }
    public bool IsUpdated { get; set; }
    public string? ErrorMessage { get; set; }
}
