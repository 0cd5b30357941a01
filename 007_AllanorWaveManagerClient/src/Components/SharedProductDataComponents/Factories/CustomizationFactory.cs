/*
 * Produces a customized copy of product data by overlaying an update request onto a JSON deep
 * clone of it. The system section is overwritten field by field. Wireless elements, wireless
 * interfaces and network interfaces are each looked up by Name in the request's keyed
 * customization collections. In every section a null request value keeps the existing value, so a
 * request only needs to carry the fields it changes. The four apply steps write to separate parts
 * of the clone, so their order does not change the result.
 */
using Allanor.WaveManager.Shared.DTO.CustomizableData;
using Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;
using System.Text.Json;

namespace Allanor.WaveManager.Client.Components.SharedProductDataComponents.Factories
{
    public static class CustomizationFactory
    {
        public static CustomizableProductDataDTO? GetCustomizedProductData(
            CustomizableProductDataDTO customizableProductData,
            CustomizationUpdateRequestDTO customizationUpdateData)
        {
            // A null source yields null, while a null request returns the very same instance
            // rather than a copy, so in that case the result is not independent of the input.
            if (customizableProductData == null)
                return default;

            // Return the source unchanged when there is nothing to apply
            if (customizationUpdateData == null)
                return customizableProductData;

            // Deep copy so the original object is never mutated
            var result = DeepClone(customizableProductData);

            // Each Apply method mutates the clone in place and returns nothing.
            ApplySystemCustomization(result, customizationUpdateData);
            ApplyWirelessElementsCustomizations(result, customizationUpdateData);
            ApplyWirelessInterfacesCustomizations(result, customizationUpdateData);
            ApplyNetworkInterfacesCustomizations(result, customizationUpdateData);

            return result;
        }

        private static void ApplySystemCustomization(
            CustomizableProductDataDTO customizableProductData,
            CustomizationUpdateRequestDTO customizationUpdateData)
        {
            var source = customizableProductData.CustomizableSystemData;
            var target = customizableProductData.CustomizableSystemData;

            // Products without system data, or requests without a system customization, leave the
            // clone untouched.
            if (source is null || target is null)
                return;

            var customization = customizationUpdateData.SystemCustomization;

            if (customization is null)
                return;

            // A field is overwritten only when the request value is non-null. For example, a
            // request with only Hostname set changes Hostname and leaves Description and the NTP
            // settings as cloned.
            target.Hostname = customization.Hostname ?? source.Hostname;
            target.Description = customization.Description ?? source.Description;
            target.NTPServerNames = customization.NTPServerNames ?? source.NTPServerNames;
            target.NTPServerPort = customization.NTPServerPort ?? source.NTPServerPort;
        }

        private static void ApplyWirelessElementsCustomizations(
            CustomizableProductDataDTO customizableProductData,
            CustomizationUpdateRequestDTO customizationUpdateData)
        {
            var source = customizableProductData.CustomizableWirelessElements;
            var target = customizableProductData.CustomizableWirelessElements;

            if (source == null || target == null)
                return;

            var customizations = customizationUpdateData.WirelessElementCustomizations;

            if (customizations == null)
                return;

            // Iterates the product's elements rather than the request's entries. Request keys with
            // no matching element name are therefore ignored, and elements with no entry stay
            // unchanged.
            foreach (var element in target)
            {
                // The bool return is ignored: a missing key leaves customization null, and the
                // next check skips that element.
                customizations.TryGetValue(element.Name, out var customization);

                if (customization is null)
                    continue;

                // Same overlay rule as the system section: only non-null request fields replace
                // the element's values.
                element.State = customization.State ?? element.State;
                element.Label = customization.Label ?? element.Label;
                element.WiFiMode = customization.WiFiMode ?? element.WiFiMode;
                element.Band = customization.Band ?? element.Band;
                element.ChannelWidth = customization.ChannelWidth ?? element.ChannelWidth;
                element.PrimaryChannel = customization.PrimaryChannel ?? element.PrimaryChannel;
                element.PrimaryWideSegment = customization.PrimaryWideSegment ?? element.PrimaryWideSegment;
                element.SecondaryWideSegment = customization.SecondaryWideSegment ?? element.SecondaryWideSegment;
                element.MaximalTransmitPower_dBm = customization.MaximalTransmitPower_dBm ?? element.MaximalTransmitPower_dBm;
            }
        }

        private static void ApplyWirelessInterfacesCustomizations(
            CustomizableProductDataDTO customizableProductData,
            CustomizationUpdateRequestDTO customizationUpdateData)
        {
            var source = customizableProductData.CustomizableWirelessInterfaces;
            var target = customizableProductData.CustomizableWirelessInterfaces;

            if (source == null || target == null)
                return;

            var customizations = customizationUpdateData.WirelessInterfaceCustomizations;

            if (customizations == null)
                return;

            // Matching works as for wireless elements: by interface Name, skipping interfaces that
            // have no entry.
            foreach (var wirelessInterface in target)
            {
                customizations.TryGetValue(wirelessInterface.Name, out var customization);

                if (customization is null)
                    continue;

                wirelessInterface.Role = customization.Role ?? wirelessInterface.Role;
                wirelessInterface.Ssid = customization.Ssid ?? wirelessInterface.Ssid;
                wirelessInterface.SecurityMode = customization.SecurityMode ?? wirelessInterface.SecurityMode;
                // A null SecurityKey in the request keeps the stored key, so this path cannot
                // clear a key to null.
                wirelessInterface.SecurityKey = customization.SecurityKey ?? wirelessInterface.SecurityKey;
            }
        }

        private static void ApplyNetworkInterfacesCustomizations(
            CustomizableProductDataDTO customizableProductData,
            CustomizationUpdateRequestDTO customizationUpdateData)
        {
            var source = customizableProductData.CustomizableNetworkInterfaces;
            var target = customizableProductData.CustomizableNetworkInterfaces;

            if (source == null || target == null)
                return;

            var customizations = customizationUpdateData.NetworkInterfaceCustomizations;

            if (customizations == null)
                return;

            // Network interfaces are matched by Name in the same way, and interfaces without an
            // entry keep all their values.
            foreach (var networkInterface in target)
            {
                customizations.TryGetValue(networkInterface.Name, out var customization);

                if (customization is null)
                    continue;

                networkInterface.Label = customization.Label ?? networkInterface.Label;
                networkInterface.State = customization.State ?? networkInterface.State;
                networkInterface.IPv4Mode = customization.IPv4Mode ?? networkInterface.IPv4Mode;
                // List-like fields such as address lists are replaced as a whole when supplied,
                // not merged with the existing entries.
                networkInterface.IPv4Addresses = customization?.IPv4Addresses ?? networkInterface.IPv4Addresses;
                networkInterface.IPv4Gateway = customization?.IPv4Gateway ?? networkInterface.IPv4Gateway;
                networkInterface.IPv4DnsAddresses = customization?.IPv4DnsAddresses ?? networkInterface.IPv4DnsAddresses;
                networkInterface.IPv6Mode = customization?.IPv6Mode ?? networkInterface.IPv6Mode;
                networkInterface.IPv6Addresses = customization?.IPv6Addresses ?? networkInterface.IPv6Addresses;
                networkInterface.IPv6Gateway = customization?.IPv6Gateway ?? networkInterface.IPv6Gateway;
                networkInterface.AssociatedInterfaceNames = customization?.AssociatedInterfaceNames ?? networkInterface.AssociatedInterfaceNames;
            }
        }

        /// <summary>
        /// Round-trips through System.Text.Json with default options, so only members the
        /// serializer both writes and reads survive in the copy. The null-forgiving operator
        /// assumes deserialization returns a non-null value.
        /// </summary>
        private static T DeepClone<T>(T source) => JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(source))!;
    }
}
