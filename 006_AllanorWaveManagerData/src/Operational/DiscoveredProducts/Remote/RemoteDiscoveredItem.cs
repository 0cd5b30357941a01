/*
 * Carries the same fields as LocalDiscoveredItem except ListeningInterfaceName. A remote entry
 * therefore records the listening interface only by its IP address.
 */
namespace Allanor.WaveManager.Data.Operational.DiscoveredProducts.Remote
{
    public class RemoteDiscoveredItem
    {
        /// <summary>
        /// Id is a plain string with no initializer, so it stays null until it is assigned.
        /// </summary>
        public string Id { get; set; }
        public int Code { get; set; }
        public string SerialNumber { get; set; }
        public string IPAddress { get; set; }
        public string MACAddress { get; set; }
        public string Description { get; set; }
        public string IPGateway { get; set; }
        public string IPMask { get; set; }
        public bool IsDhcpEnabled { get; set; }
        public string FirmwareId { get; set; }
        public string FirmwareName { get; set; }
        public string FirmwareVersion { get; set; }
        public string FirmwareExtension { get; set; }
        public string ListeningInterfaceIPAddress { get; set; }
        /// <summary>
        /// BrokerPort reads 0 when the value is not set.
        /// </summary>
        public int BrokerPort { get; set; }
    }
}
