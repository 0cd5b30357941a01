/*
 * Holds the outcome of a local discovery: the items found, which start as an empty list so callers
 * can add to them at once, and a flag for whether a response arrived.
 */
using Allanor.WaveManager.Data.Operational.DiscoveredProducts.Local;

namespace Allanor.WaveManager.Communication.Services.OperationalService.DiscoveryServices.Local
{
    public class LocalDiscoveryResponse
    {
        public List<LocalDiscoveredItem> LocalDiscoveredItems { get; set; } = new List<LocalDiscoveredItem>();
        public bool IsResponseReceived { get; set; }
    }
}
