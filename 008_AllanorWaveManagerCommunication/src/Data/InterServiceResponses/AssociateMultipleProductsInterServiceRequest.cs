/*
 * Batches several single-product association requests into one nullable list.
 */
namespace Allanor.WaveManager.Communication.Data.InterServiceResponses;

public class AssociateMultipleProductsInterServiceRequest
{
    public List<AssociateProductInterServiceRequest>? Requests { get; set; }
}
