/*
 * Editable settings of one network interface: its identity and state, its IPv4 and IPv6
 * addressing, and the interfaces linked to it.
 */
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Shared.DTO.CustomizableData
{
    /// <summary>
    /// Used to create or update fields of the NetworkInterface
    /// </summary>
    public class CustomizableNetworkInterfaceDataDTO
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public EState State { get; set; }

        /// <summary>
        /// Each mode is paired with the address list and gateway below it; only IPv4 also carries
        /// DNS server addresses.
        /// </summary>
        public EIPv4Mode IPv4Mode { get; set; }
        public List<IPv4AddressDTO> IPv4Addresses { get; set; }
        public string IPv4Gateway { get; set; }
        public List<string> IPv4DnsAddresses { get; set; }
        public EIPv6Mode IPv6Mode { get; set; }
        public List<IPv6AddressDTO> IPv6Addresses { get; set; }
        public string IPv6Gateway { get; set; }

        /// <summary>
        /// Other interfaces are referenced by their names as strings, not as objects.
        /// </summary>
        public List<string> AssociatedInterfaceNames { get; set; }
    }
}
