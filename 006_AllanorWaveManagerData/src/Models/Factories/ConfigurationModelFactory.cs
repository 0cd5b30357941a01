/*
 * Converts configuration objects received over MQTT into the data-layer models for one product:
 * physical interfaces, wireless interfaces and network interfaces. Each method is a pure mapping
 * that stamps the given productId on the result and replaces missing optional values with fixed
 * defaults, so the resulting models carry no nulls where a fallback exists. CreateElement picks
 * the model subtype from the interface type, and CreateWirelessInterface needs the database id of
 * an already stored wireless element. The methods share no state and can be called in any order.
 */
using Allanor.WaveManager.Data.Models.Statuses;
using Allanor.WaveManager.MqttData.ConfigurationDatas;
using Allanor.WaveManager.MqttData.Statuses;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Allanor.WaveManager.Data.Models.Factories
{
    /// <summary>
    /// Factory for creating product configuration models from MQTT configuration data
    /// </summary>
    public static class ConfigurationModelFactory
    {
        /// <summary>
        /// Creates an appropriate Element instance based on the physical interface type
        /// </summary>
        public static Element CreateElement(string productId, PhysicalInterfaceConfiguration physicalInterfaceConfiguration)
        {
            // The Type value chooses which subclass is built. Each branch sets Type from its own
            // case rather than copying it. Nullable State values become the enum default when
            // missing.
            switch (physicalInterfaceConfiguration.Type)
            {
                // A missing Ethernet label becomes "LAN". An empty label from the configuration is
                // kept as it is, because only null triggers the fallback.
                case EElementType.Ethernet:
                    return new Element
                    {
                        Name = physicalInterfaceConfiguration.Name,
                        Type = EElementType.Ethernet,
                        State = physicalInterfaceConfiguration.State.GetValueOrDefault(),
                        Label = physicalInterfaceConfiguration.Label ?? "LAN",
                        MacAddress = physicalInterfaceConfiguration.MACAddress, // Read-only, set by product
                        MTU_O = physicalInterfaceConfiguration.MTU_O,
                        ProductId = productId
                    };

                // Missing Band, WiFiMode and ChannelWidth become their enum defaults. A missing
                // PrimaryChannel becomes -1, the same "unset" value WirelessInterfaceStatus uses.
                // The wide segments and transmit power are copied even when they are null.
                case EElementType.Wireless:
                    return new WirelessElement
                    {
                        Name = physicalInterfaceConfiguration.Name,
                        Type = EElementType.Wireless,
                        State = physicalInterfaceConfiguration.State.GetValueOrDefault(),
                        Label = physicalInterfaceConfiguration.Label ?? string.Empty,
                        MacAddress = physicalInterfaceConfiguration.MACAddress, // Read-only, set by product
                        MTU_O = physicalInterfaceConfiguration.MTU_O,
                        Band = physicalInterfaceConfiguration.Band != null ? physicalInterfaceConfiguration.Band.Value : default,
                        WiFiMode = physicalInterfaceConfiguration.WiFiMode != null ? physicalInterfaceConfiguration.WiFiMode.Value : default,
                        ChannelWidth = physicalInterfaceConfiguration.ChannelWidth != null ? physicalInterfaceConfiguration.ChannelWidth.Value : default,
                        PrimaryChannel = physicalInterfaceConfiguration.PrimaryChannel != null ? physicalInterfaceConfiguration.PrimaryChannel.Value : -1,
                        PrimaryWideSegment = physicalInterfaceConfiguration.PrimaryWideSegment,
                        SecondaryWideSegment = physicalInterfaceConfiguration.SecondaryWideSegment,
                        MaximalTransmitPower_dBm = physicalInterfaceConfiguration.MaximalTransmitPower_dBm,
                        ProductId = productId
                    };
                // A missing GNSS label takes the description text of the Gnss enum value, obtained
                // through GetDescription.
                case EElementType.Gnss:
                    return new GnssElement
                    {
                        Name = physicalInterfaceConfiguration.Name,
                        Type = EElementType.Gnss,
                        State = physicalInterfaceConfiguration.State.GetValueOrDefault(),
                        Label = physicalInterfaceConfiguration.Label ?? EElementType.Gnss.GetDescription(),
                        MacAddress = physicalInterfaceConfiguration.MACAddress, // Read-only, set by product
                        MTU_O = physicalInterfaceConfiguration.MTU_O,
                        ProductId = productId
                    };
                // Cellular is the only branch that replaces a null MAC address with an empty
                // string. The other branches pass null through.
                case EElementType.Cellular:
                    return new CellularElement
                    {
                        Name = physicalInterfaceConfiguration.Name,
                        Type = EElementType.Cellular,
                        State = physicalInterfaceConfiguration.State.GetValueOrDefault(),
                        Label = physicalInterfaceConfiguration.Label ?? string.Empty,
                        MacAddress = physicalInterfaceConfiguration.MACAddress ?? string.Empty, // Read-only, set by product
                        MTU_O = physicalInterfaceConfiguration.MTU_O,
                        ProductId = productId
                    };
                // Any unhandled interface type yields null, so callers must check the result
                // before using or storing it.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Creates a WirelessInterface from wireless configuration
        /// </summary>
        public static WirelessInterface CreateWirelessInterface(
            string productId,
            int wirelessElementId,
            WirelessConfiguration wirelessConfiguration)
        {
            // The wireless element id links this interface to its stored parent element. When Role
            // is missing it defaults to Client, and when SecurityMode is missing it takes the enum
            // default. A null SSID or key becomes an empty string.
            return new WirelessInterface
            {
                Name = wirelessConfiguration.Name,
                WirelessElementName = wirelessConfiguration.PhysicalInterfaceName,
                Role = wirelessConfiguration.Role ?? EWirelessRole.Client,
                Ssid = wirelessConfiguration.Ssid ?? string.Empty,
                SecurityMode = wirelessConfiguration.SecurityMode.GetValueOrDefault(),
                SecurityKey = wirelessConfiguration.SecurityKey ?? string.Empty,
                WirelessElementId = wirelessElementId,
                ProductId = productId,
            };
        }

        /// <summary>
        /// Creates a NetworkInterface from network configuration
        /// </summary>
        public static NetworkInterface CreateNetworkInterface(
            string productId,
            NetworkConfiguration networkConfiguration)
        {
            // When the label is null or empty, the Name is used instead. Addressing defaults to
            // DHCP for IPv4 and SLAAC for IPv6. The initial status takes its timestamp from the
            // server clock, because the configuration carries none. Null address lists become
            // empty lists. An IPv6 entry with no prefix length gets 64.
            return new NetworkInterface
            {
                Name = networkConfiguration.Name,
                Label = (string.IsNullOrEmpty(networkConfiguration.Label)) ? networkConfiguration.Name : networkConfiguration.Label,
                State = networkConfiguration.State.GetValueOrDefault(),
                IPv4Mode = networkConfiguration.IPv4Mode ?? EIPv4Mode.DHCP,
                IPv6Mode = networkConfiguration.IPv6Mode ?? EIPv6Mode.SLAAC,
                AssociatedInterfaceNames = networkConfiguration.AssociatedInterfaceNames ?? [],
                CurrentStatus = new NetworkInterfaceStatus
                {
                    ProductionDateTime_Utc = DateTime.UtcNow,
                    IPv4Addresses = networkConfiguration.IPv4Addresses?.Select(ipv4AddressData => new Models.NetworkDatas.IPv4AddressData
                    {
                        IPv4Address = ipv4AddressData.IPv4Address ?? string.Empty,
                        IPv4Mask = ipv4AddressData.IPv4Mask ?? string.Empty
                    }).ToList() ?? [],
                    IPv4Gateway = networkConfiguration.IPv4Gateway ?? string.Empty,
                    IPv4DnsAddresses = networkConfiguration.IPv4DnsAddresses ?? [],
                    IPv6Addresses = networkConfiguration.IPv6Addresses?.Select(ipv6AddressData => new Models.NetworkDatas.IPv6AddressData
                    {
                        IPv6Address = ipv6AddressData.IPv6Address ?? string.Empty,
                        IPv6PrefixLength = ipv6AddressData.IPv6PrefixLength ?? 64
                    }).ToList() ?? [],
                    IPv6Gateway = networkConfiguration.IPv6Gateway ?? string.Empty,
                    MacAddress = string.Empty  // Not present in network configuration - set by product itself
                },
                ProductId = productId
            };
        }
    }
}
