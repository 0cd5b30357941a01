/*
 * Status of one mesh link on a wireless interface: mesh state and id, metric, discovery timeout
 * and retry counts, and the destination and next-hop MAC addresses.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.MqttData.Statuses
{
    public class MeshLinkStatus : BaseStatus
    {
        public string? WirelessInterfaceName { get; set; }
        public EMeshState State { get; set; }
        public string? MeshId { get; set; }
        public int Metric { get; set; }
        public int DiscoveryTimeout { get; set; }
        public int DiscoveryRetries { get; set; }
        public string? DestinationMACAddress { get; set; }
        public string? NextHopMACAddress { get; set; }
    }
}
