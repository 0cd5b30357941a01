/*
 * Asks for one product's license at a given level for DurationMonths months, with an
 * automatic-renewal flag, on behalf of a user.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Communication.Data.InterServiceRequests;

public class ActivateProductLicenseInterServiceRequest
{
    public string? ProductId { get; set; }

    public ELicenseLevel LicenseLevel { get; set; }

    public int DurationMonths { get; set; }

    public bool IsAutomaticRenewalEnabled { get; set; }

    public string? UserName { get; set; }
}
