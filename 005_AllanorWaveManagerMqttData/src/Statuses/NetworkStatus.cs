/*
 * Addressing status of one network interface, reusing the IPv4AddressItem and IPv6AddressItem
 * shapes from the configuration data; every list and string is nullable.
 */
using Allanor.WaveManager.MqttData.ConfigurationDatas;

namespace Allanor.WaveManager.MqttData.Statuses
{
    public class NetworkStatus : BaseStatus
    {
        #region Properties

        public string? NetworkInterfaceName { get; set; }
        public List<IPv4AddressItem>? IPv4Addresses { get; set; }
        public string? IPv4Gateway { get; set; }
        public List<string>? IPv4DnsAddresses { get; set; }
        public List<IPv6AddressItem>? IPv6Addresses { get; set; }
        public string? IPv6Gateway { get; set; }
        public string? MACAddress { get; set; }
        #endregion
    }
}
