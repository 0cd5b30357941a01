/*
 * Batches several product license activations into one nullable list.
 */
namespace Allanor.WaveManager.Communication.Data.InterServiceRequests;

public class ActivateMultipleProductLicensesInterServiceRequest
{
    public List<ActivateProductLicenseInterServiceRequest>? Requests { get; set; }
}
