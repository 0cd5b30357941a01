/*
 * Carries the fields reported for a locally discovered item: its identity, its IP settings, its
 * firmware details, the interface that received it and a broker port.
 */
namespace Allanor.WaveManager.Data.Operational.DiscoveredProducts.Local
{
    public class LocalDiscoveredItem
    {
        public string Id { get; set; }
        public int Code { get; set; }
        public string SerialNumber { get; set; }
        public string IPAddress { get; set; }
        public string MACAddress { get; set; }
        public string Description { get; set; }
        public string IPGateway { get; set; }
        public string IPMask { get; set; }
        /// <summary>
        /// IsDhcpEnabled defaults to false when the value is not set.
        /// </summary>
        public bool IsDhcpEnabled { get; set; }
        public string FirmwareId { get; set; }
        public string FirmwareName { get; set; }
        public string FirmwareVersion { get; set; }
        public string FirmwareExtension { get; set; }
        public string ListeningInterfaceIPAddress { get; set; }
        /// <summary>
        /// ListeningInterfaceName has no matching property in RemoteDiscoveredItem.
        /// </summary>
        public string ListeningInterfaceName { get; set; }
        /// <summary>
        /// BrokerPort is an int, so it reads 0 when the value is not set.
        /// </summary>
        public int BrokerPort { get; set; }
    }
}
