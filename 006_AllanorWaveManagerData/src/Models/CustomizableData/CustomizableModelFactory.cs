/*
 * Turns product configuration data into editable customizable models.
 * CreateCustomizableProductData sorts the physical interface configurations by element type into
 * four lists, each built by its own per-type creator. It also maps the network, wireless and
 * system configurations through their own creators. The creators replace missing optional inputs
 * with defaults: empty strings, empty lists or fixed enum values. They share no state, so each can
 * also be called on its own for a single item.
 */
using Allanor.WaveManager.Data.Models.NetworkDatas;
using Allanor.WaveManager.MqttData.ConfigurationDatas;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Data.Models.CustomizableData
{
    public static class CustomizableModelFactory
    {
        #region Methods

        /// <summary>
        /// A null PhysicalInterfaceConfigurations leaves all four element lists null rather than
        /// empty. Entries whose Type is not Ethernet, Wireless, Cellular or Gnss are dropped, and
        /// each list filters the source separately, so the source is enumerated four times. Null
        /// network or wireless collections also give null lists, and a null SystemConfiguration
        /// gives a null system model.
        /// </summary>
        public static CustomizableProductData CreateCustomizableProductData(ProductConfigurationData productConfigurationData)
        {
            return new CustomizableProductData
            {
                CustomizableSystemData = productConfigurationData.SystemConfiguration != null 
                    ? CreateCustomizableSystemData(productConfigurationData.SystemConfiguration) 
                    : null,
                CustomizableElements = productConfigurationData.PhysicalInterfaceConfigurations?
                    .Where(e => e.Type == EElementType.Ethernet)
                    .Select(CreateCustomizableElement)
                    .ToList(),
                CustomizableWirelessElements = productConfigurationData.PhysicalInterfaceConfigurations?
                    .Where(e => e.Type == EElementType.Wireless)
                    .Select(CreateCustomizableWirelessElement)
                    .ToList(),
                CustomizableCellularElements = productConfigurationData.PhysicalInterfaceConfigurations?
                    .Where(e => e.Type == EElementType.Cellular)
                    .Select(CreateCustomizableCellularElement)
                    .ToList(),
                CustomizableGnssElements = productConfigurationData.PhysicalInterfaceConfigurations?
                    .Where(e => e.Type == EElementType.Gnss)
                    .Select(CreateCustomizableGnssElement)
                    .ToList(),
                CustomizableNetworkInterfaces = productConfigurationData.NetworkConfigurations?.Select(CreateCustomizableNetworkInterface)
                    .ToList(),
                CustomizableWirelessInterfaces = productConfigurationData.WirelessConfigurations?.Select(CreateCustomizableWirelessInterface)
                    .ToList()
            };
        }

        /// <summary>
        /// Used for Ethernet elements by the product factory. A null Label falls back to
        /// GetDefaultElementLabel, so an unlabelled Ethernet element gets "LAN", but an empty
        /// non-null label is kept as it is. A missing State becomes the enum's default value.
        /// </summary>
        public static CustomizableElementData CreateCustomizableElement(
            PhysicalInterfaceConfiguration physicalInterfaceConfiguration)
        {
            return new CustomizableElementData
            {
                Name = physicalInterfaceConfiguration.Name,
                State = physicalInterfaceConfiguration.State.GetValueOrDefault(),
                Label = physicalInterfaceConfiguration.Label ?? GetDefaultElementLabel(physicalInterfaceConfiguration.Type),
                MTU_O = physicalInterfaceConfiguration.MTU_O
            };
        }
        /// <summary>
        /// Adds radio settings on top of the shared element fields. Missing Band, WiFiMode and
        /// ChannelWidth become their enum default values, but a missing PrimaryChannel becomes -1
        /// rather than 0. Wide segments and maximal transmit power are copied unchanged.
        /// GetDefaultElementLabel has no Wireless case, so an unlabelled wireless element gets an
        /// empty label.
        /// </summary>
        public static CustomizableWirelessElementData CreateCustomizableWirelessElement(
            PhysicalInterfaceConfiguration physicalInterfaceConfiguration)
        {
            return new CustomizableWirelessElementData
            {
                Name = physicalInterfaceConfiguration.Name,
                State = physicalInterfaceConfiguration.State.GetValueOrDefault(),
                Label = physicalInterfaceConfiguration.Label ?? GetDefaultElementLabel(physicalInterfaceConfiguration.Type),
                MTU_O = physicalInterfaceConfiguration.MTU_O,
                Band = physicalInterfaceConfiguration.Band.GetValueOrDefault(),
                WiFiMode = physicalInterfaceConfiguration.WiFiMode.GetValueOrDefault(),
                ChannelWidth = physicalInterfaceConfiguration.ChannelWidth.GetValueOrDefault(),
                PrimaryChannel = physicalInterfaceConfiguration.PrimaryChannel.GetValueOrDefault(-1),
                PrimaryWideSegment = physicalInterfaceConfiguration.PrimaryWideSegment,
                SecondaryWideSegment = physicalInterfaceConfiguration.SecondaryWideSegment,
                MaximalTransmitPower_dBm = physicalInterfaceConfiguration.MaximalTransmitPower_dBm
            };
        }
        /// <summary>
        /// Same mapping as the base element; GetDefaultElementLabel has no Cellular case, so an
        /// unlabelled cellular element gets an empty string label.
        /// </summary>
        public static CustomizableCellularElementData CreateCustomizableCellularElement(
            PhysicalInterfaceConfiguration physicalInterfaceConfiguration)
        {
            return new CustomizableCellularElementData
            {
                Name = physicalInterfaceConfiguration.Name,
                State = physicalInterfaceConfiguration.State.GetValueOrDefault(),
                Label = physicalInterfaceConfiguration.Label ?? GetDefaultElementLabel(physicalInterfaceConfiguration.Type),
                MTU_O = physicalInterfaceConfiguration.MTU_O
            };
        }

        /// <summary>
        /// An unlabelled GNSS element takes its label from the description of the Gnss enum value
        /// through GetDescription.
        /// </summary>
        public static CustomizableGnssElementData CreateCustomizableGnssElement(
            PhysicalInterfaceConfiguration physicalInterfaceConfiguration)
        {
            return new CustomizableGnssElementData
            {
                Name = physicalInterfaceConfiguration.Name,
                State = physicalInterfaceConfiguration.State.GetValueOrDefault(),
                Label = physicalInterfaceConfiguration.Label ?? GetDefaultElementLabel(physicalInterfaceConfiguration.Type),
                MTU_O = physicalInterfaceConfiguration.MTU_O
            };
        }

        /// <summary>
        /// Only Ethernet and Gnss have a default label; any other type, including Wireless and
        /// Cellular, yields an empty string, not null.
        /// </summary>
        private static string GetDefaultElementLabel(EElementType type)
        {
            return type switch
            {
                EElementType.Ethernet => "LAN",
                EElementType.Gnss => type.GetDescription(),
                _ => string.Empty
            };
        }

        /// <summary>
        /// A missing role defaults to Client, while a missing SecurityMode becomes the enum's
        /// default value; a null SSID or key becomes an empty string.
        /// </summary>
        public static CustomizableWirelessInterfaceData CreateCustomizableWirelessInterface(
            WirelessConfiguration wirelessConfiguration)
        {
            return new CustomizableWirelessInterfaceData
            {
                Name =  wirelessConfiguration.Name,
                PhysicalInterfaceName = wirelessConfiguration.PhysicalInterfaceName,
                Role =  wirelessConfiguration.Role.GetValueOrDefault(EWirelessRole.Client),
                Ssid = wirelessConfiguration.Ssid ?? string.Empty,
                SecurityMode = wirelessConfiguration.SecurityMode.GetValueOrDefault(),
                SecurityKey = wirelessConfiguration.SecurityKey ?? string.Empty
            };
        }

        /// <summary>
        /// Unlike the element creators, the label falls back to Name for both null and empty
        /// labels, so a Label of "" yields the interface name. A missing IPv4 mode becomes DHCP, a
        /// missing IPv6 mode becomes the enum default, and an IPv6 entry without a prefix length
        /// gets 64. Address entries are rebuilt with null strings turned into empty ones, and every
        /// list is non-null, empty when its source is null.
        /// </summary>
        public static CustomizableNetworkInterfaceData CreateCustomizableNetworkInterface(
            NetworkConfiguration networkConfiguration)
        {
            return new CustomizableNetworkInterfaceData
            {
                Name = networkConfiguration.Name,
                Label = !string.IsNullOrEmpty(networkConfiguration.Label) ? networkConfiguration.Label : networkConfiguration.Name,
                State = networkConfiguration.State.GetValueOrDefault(),

                IPv4Mode = networkConfiguration.IPv4Mode.GetValueOrDefault(EIPv4Mode.DHCP),
                IPv4Addresses = networkConfiguration.IPv4Addresses?.Select(ipv4AddressData => new IPv4AddressData
                {
                    IPv4Address = ipv4AddressData.IPv4Address ?? string.Empty,
                    IPv4Mask = ipv4AddressData.IPv4Mask ?? string.Empty
                }).ToList() ?? [],
                IPv4Gateway = networkConfiguration.IPv4Gateway ?? string.Empty,
                IPv4DnsAddresses = networkConfiguration.IPv4DnsAddresses ?? [],

                IPv6Mode = networkConfiguration.IPv6Mode.GetValueOrDefault(),
                IPv6Addresses = networkConfiguration.IPv6Addresses?.Select(ipv6AddressData => new IPv6AddressData
                {
                    IPv6Address = ipv6AddressData.IPv6Address ?? string.Empty,
                    IPv6PrefixLength = ipv6AddressData.IPv6PrefixLength ?? 64
                }).ToList() ?? [],
                IPv6Gateway = networkConfiguration.IPv6Gateway ?? string.Empty,

                AssociatedInterfaceNames = networkConfiguration.AssociatedInterfaceNames ?? []
            };
        }
        /// <summary>
        /// Hostname, Description and NTPServerPort are copied as they are, null included; only a
        /// missing NTP server name list is replaced by an empty list.
        /// </summary>
        public static CustomizableSystemData CreateCustomizableSystemData(
            SystemConfiguration systemConfiguration)
        {
            return new CustomizableSystemData
            {
                Hostname = systemConfiguration.Hostname,
                Description = systemConfiguration.Description,
                NTPServerNames = systemConfiguration.NTPServerNames ?? [],
                NTPServerPort = systemConfiguration.NTPServerPort
            };
        }

        #endregion
    }
}
