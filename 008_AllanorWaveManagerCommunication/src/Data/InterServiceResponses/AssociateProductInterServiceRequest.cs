/*
 * Asks to associate one product by serial number, with an optional group id, customization data
 * and version, and a license request.
 */
using Allanor.WaveManager.Data.Models.Licenses;
using Allanor.WaveManager.Data.Models.Updates;

namespace Allanor.WaveManager.Communication.Data.InterServiceResponses;

public class AssociateProductInterServiceRequest
{
    public string? SerialNumber { get; set; }
    public int? GroupId { get; set; }
    public CustomizationUpdateData? CustomizationData { get; set; }
    public string? CustomizationVersion { get; set; }
    public LicenseRequest? LicenseRequest { get; set; }
}
