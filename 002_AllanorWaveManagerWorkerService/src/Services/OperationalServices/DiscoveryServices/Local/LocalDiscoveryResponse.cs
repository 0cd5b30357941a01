/*
 * Holds the result of a local discovery run: whether a reply arrived, and the discovered items in
 * a list that starts empty instead of null.
 */
using Allanor.WaveManager.Data.Operational.DiscoveredProducts.Local;

namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.DiscoveryServices.Local
{
    /// <summary>
    /// Manage local discovery response (Discovery nodes)
    /// </summary>
    public class LocalDiscoveryResponse
    {
        public bool IsResponseReceived { get; set; }
        public List<LocalDiscoveredItem> LocalDiscoveredItems { get; set; } = new List<LocalDiscoveredItem>();
    }
}
