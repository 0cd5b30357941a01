/*
 * Describes one network: its identity, its state, and IPv4 and IPv6 settings, plus the interfaces
 * tied to it. Every property is nullable, so a partial configuration leaves the parts it does not
 * set as null.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.MqttData.ConfigurationDatas
{
    public class NetworkConfiguration
    {
        public string?                  Name                    { get; set; }
        public string?                  Label                   { get; set; }
        public EState?                  State                   { get; set; }

        public EIPv4Mode?               IPv4Mode                { get; set; }
        public List<IPv4AddressItem>?   IPv4Addresses           { get; set; }
        public string?                  IPv4Gateway             { get; set; }
        /// <summary>
        /// IPv4 has a DNS server list, but the IPv6 group below has no matching property.
        /// </summary>
        public List<string>?            IPv4DnsAddresses        { get; set; }

        public EIPv6Mode?               IPv6Mode                { get; set; }
        public List<IPv6AddressItem>?   IPv6Addresses           { get; set; }
        public string?                  IPv6Gateway             { get; set; }

        /// <summary>
        /// These are plain name strings, and nothing here checks them against any interface.
        /// </summary>
        public List<string>?            AssociatedInterfaceNames { get; set; }
    }
}
