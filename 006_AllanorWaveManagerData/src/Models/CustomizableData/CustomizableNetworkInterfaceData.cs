/*
 * Editable addressing settings of one network interface, filled by
 * CustomizableModelFactory.CreateCustomizableNetworkInterface. The properties are initialised with
 * default!, so a directly constructed instance holds null strings and lists until they are
 * assigned. The factory always sets non-null strings and lists.
 */
using Allanor.WaveManager.Data.Models.NetworkDatas;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Data.Models.CustomizableData
{
    public class CustomizableNetworkInterfaceData
    {
        public string Name { get; set; } = default!;
        public string Label { get; set; } = default!;
        public EState State { get; set; } = default!;

        public EIPv4Mode IPv4Mode { get; set; } = default!;
        public List<IPv4AddressData> IPv4Addresses { get; set; } = default!;
        public string IPv4Gateway { get; set; } = default!;
        public List<string> IPv4DnsAddresses { get; set; } = default!;

        public EIPv6Mode IPv6Mode { get; set; } = default!;
        public List<IPv6AddressData> IPv6Addresses { get; set; } = default!;
        public string IPv6Gateway { get; set; } = default!;

        public List<string> AssociatedInterfaceNames { get; set; } = default!;

    }
}
