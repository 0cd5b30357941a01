/*
 * Update payload for one network interface identified by Name. Every property is nullable, so any
 * setting can be left out of a request: addressing modes, static IPv4 and IPv6 addresses,
 * gateways, DNS servers, and the names of associated interfaces.
 */
using Allanor.WaveManager.MqttData.ConfigurationDatas;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.MqttData.Updates
{
    public class NetworkInterfaceUpdateRequestData
    {
        #region Properties

        public string? Name { get; set; }
        public string? Label { get; set; }
        public EState? State { get; set; }
        public EIPv4Mode? IPv4Mode { get; set; }
        public List<IPv4AddressItem>? IPv4Addresses { get; set; }
        public string? IPv4Gateway { get; set; }
        public List<string>? IPv4DnsAddresses { get; set; }
        public EIPv6Mode? IPv6Mode { get; set; }
        public List<IPv6AddressItem>? IPv6Addresses { get; set; }
        public string? IPv6Gateway { get; set; }
        public List<string>? AssociatedInterfaceNames { get; set; }
        #endregion
    }
}
