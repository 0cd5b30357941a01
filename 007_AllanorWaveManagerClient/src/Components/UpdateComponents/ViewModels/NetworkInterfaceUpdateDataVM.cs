/*
 * Collects which network interface settings the user chose to change and their new values, then
 * turns only the chosen ones into a NetworkInterfaceUpdateRequestDTO. Each group has a selection
 * flag; a group whose flag is false is sent as null whatever its value holds. The validity
 * properties run the address strings through IPAddressValidityChecker. The constants supply
 * default values and the IPv6 prefix range.
 */
using Allanor.WaveManager.Client.Tools;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Tools;

namespace Allanor.WaveManager.Client.Components.UpdateComponents.ViewModels
{
    public class NetworkInterfaceUpdateDataVM
    {
        public const EIPMode DEFAULT_IP_MODE = EIPMode.Static;

        public const int DEFAULT_INCREMENT = 1;

        public const string DEFAULT_IPV4_ADDRESS = "192.168.1.253";
        public const string DEFAULT_IPV4_GATEWAY = "192.168.1.1";
        public const string DEFAULT_IPV4_MASK = "255.255.255.0";

        public const string DEFAULT_IPV6_ADDRESS = "fe80::1";

        public const int MIN_IPV6_PREFIX = 1;
        /// <summary>
        /// Bounds for an IPv6 prefix length in bits; the default of 64 is what the request uses
        /// when no length was entered.
        /// </summary>
        public const int MAX_IPV6_PREFIX = 128;
        public const int DEFAULT_IPV6_PREFIX = 64;

        public const string DEFAULT_IPV6_GATEWAY = "fe80::1";

        #region Network Interface Properties

        public bool IsStateFieldSelected { get; set; } = false;

        public EState? State { get; set; }


        public bool IsLabelFieldSelected { get; set; } = false;

        public string? Label { get; set; } = null;


        // --- IP Mode ----------------------
        public bool IsIPModeFieldSelected { get; set; } = false;

        public EIPMode? IPMode { get; set; }


        // --- IPv4 -------------------------
        public bool AreIPv4AddressFieldsSelected { get; set; } = false;

        public string? IPv4Address { get; set; }

        public bool IsIPv4AddressValid => IPAddressValidityChecker.IsIPv4AddressValid(IPv4Address);


        public string? IPv4Mask { get; set; }

        /// <summary>
        /// The mask goes through the same IPv4 address check as the address itself.
        /// </summary>
        public bool IsIPv4MaskValid => IPAddressValidityChecker.IsIPv4AddressValid(IPv4Mask);


        public bool IsIPv4GatewayFieldSelected { get; set; } = false;

        public string? IPv4Gateway { get; set; } = null;

        public bool IsIPv4GatewayValid => IPAddressValidityChecker.IsIPv4AddressValid(IPv4Gateway);


        // --- IPv6 -------------------------
        public bool AreIPv6AddressFieldsSelected { get; set; } = false;

        public bool IsIPv6AddressValid => IPAddressValidityChecker.IsIPv6AddressValid(IPv6Address);

        public string? IPv6Address { get; set; }

        public int? IPv6PrefixLength { get; set; }


        public bool IsIPv6GatewayFieldSelected { get; set; } = false;

        public string? IPv6Gateway { get; set; } = null;

        public bool IsIPv6GatewayValid => IPAddressValidityChecker.IsIPv6AddressValid(IPv6Gateway);
        #endregion

        /// <summary>
        /// Checks if any field has been selected for update.
        /// </summary>
        /// <returns>
        /// True if any field has been selected for update, false otherwise.
        /// </returns>
        public bool HasAnySelectedUpdateField()
            => IsStateFieldSelected || IsLabelFieldSelected || IsIPModeFieldSelected || AreIPv4AddressFieldsSelected || IsIPv4GatewayFieldSelected
            || AreIPv6AddressFieldsSelected || IsIPv6GatewayFieldSelected;

        /// <summary>
        /// Gets the DTO associated to the modifications. The selected fields of the ViewModel are included.
        /// </summary>
        /// <returns>The UpdateDTO of the ViewModel.</returns>
        public NetworkInterfaceUpdateRequestDTO GetUpdateRequestDTO(string newIPv4Address, string newIPv6Address)
        {
            // The address strings come from the arguments, not from IPv4Address and IPv6Address,
            // so the caller decides the final addresses; the mask and prefix still come from this
            // object. One IP mode choice drives both IPv4Mode and IPv6Mode through IPModeFactory,
            // falling back to DEFAULT_IP_MODE when none was picked. A selected but empty Label is
            // sent as an empty string, not null. For example, with only
            // AreIPv6AddressFieldsSelected set and no prefix entered, the DTO holds one IPv6 entry
            // with prefix 64 and every other field null.
            return new NetworkInterfaceUpdateRequestDTO
            {
                State = IsStateFieldSelected ? State : null,
                Label = IsLabelFieldSelected ? (Label ?? string.Empty) : null,
                IPv4Mode = IsIPModeFieldSelected ? IPModeFactory.GetIPv4Mode(IPMode ?? DEFAULT_IP_MODE) : null,
                IPv4Addresses = AreIPv4AddressFieldsSelected ? new List<IPv4AddressDTO>{ new IPv4AddressDTO
                                                                                            {
                                                                                            IPv4Address = newIPv4Address,
                                                                                            IPv4Mask = IPv4Mask,
                                                                                            } } : null,
                IPv4Gateway = IsIPv4GatewayFieldSelected ? IPv4Gateway : null,
                IPv6Mode = IsIPModeFieldSelected ? IPModeFactory.GetIPv6Mode(IPMode ?? DEFAULT_IP_MODE) : null,
                IPv6Addresses = AreIPv6AddressFieldsSelected ? new List<IPv6AddressDTO>{ new IPv6AddressDTO
                                                                                            {
                                                                                                // Each selected address group yields a list with
                                                                                                // exactly one entry.
                                                                                                IPv6Address = newIPv6Address,
                                                                                                IPv6PrefixLength = IPv6PrefixLength ?? DEFAULT_IPV6_PREFIX,
                                                                                            } } : null,
                IPv6Gateway = IsIPv6GatewayFieldSelected ? IPv6Gateway : null,
            };
        }
    }
}
