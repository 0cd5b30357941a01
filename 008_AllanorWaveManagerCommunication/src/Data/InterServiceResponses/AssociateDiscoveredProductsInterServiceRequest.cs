/*
 * Wraps a nullable list of discovered products to be associated in one call.
 */
using Allanor.WaveManager.Data.Operational.DiscoveredProducts;

namespace Allanor.WaveManager.Communication.Data.InterServiceResponses;

public class AssociateDiscoveredProductsInterServiceRequest
{
    public List<DiscoveredProduct>? DiscoveredProducts { get; set; }
}
