/*
 * Holds the editable settings of one network interface, checks them and converts them between the
 * view model and several DTOs. Each editable field, or pair of fields, has a selection flag, and
 * GetUpdateRequestDTO writes a field only when its flag is set; unselected fields become null.
 * MapNetworkInterface builds an instance from a customizable DTO, and
 * GetCustomizableNetworkInterfaceDataDTO turns it back into one. Validate yields localized errors
 * tied to property names, and GetUpdateRequestDTO can shift the start address by an update index
 * for each target.
 */
using Allanor.WaveManager.Client.Components.SharedProductDataComponents.Attributes;
using Allanor.WaveManager.Client.Tools;
using Allanor.WaveManager.Shared.DTO.CustomizableData;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Tools;
using Microsoft.Extensions.Localization;
using System.ComponentModel.DataAnnotations;
using System.Net;

namespace Allanor.WaveManager.Client.Components.SharedProductDataComponents.ViewModels;

public class NetworkInterfaceDataVM : BaseProductItemDataVM
{
    /// <summary>
    /// Returned by GetCsvTargetType to name this item type in CSV handling.
    /// </summary>
    public const string CSV_TARGET_TYPE = "NetworkInterface";

    public const EIPMode DEFAULT_IP_MODE = EIPMode.Static;
    public const int DEFAULT_INCREMENT = 1;

    public const int MIN_IPV6_PREFIX = 1;
    public const int MAX_IPV6_PREFIX = 128;
    public const int DEFAULT_IPV6_PREFIX = 64;

    public override string GetCsvTargetType() => CSV_TARGET_TYPE;

    #region Behavior Fields

    /// <summary>
    /// Used as the error-message prefix in Validate and as Name in the customizable DTO.
    /// </summary>
    public string NetworkInterfaceName { get; set; } = string.Empty;
    /// <summary>
    /// Step passed to NetworkTools.IncrementIPAddress for each index step in GetIndexedIPAddress;
    /// Validate rejects zero or negative values only when selection is activated.
    /// </summary>
    public int Increment { get; set; } = DEFAULT_INCREMENT;

    #endregion //Behavior Fields

    #region Editable Fields

    [CsvField]
    public EState? State { get; set; }
    public bool IsStateFieldSelected { get; set; }

    [CsvField(AllowedValues = "string")]
    public string? Label { get; set; }
    public bool IsLabelFieldSelected { get; set; }


    [CsvField]
    public EIPMode? IPMode { get; set; }
    /// <summary>
    /// A null IPMode counts as static, so IP fields are still validated before a mode is picked.
    /// </summary>
    public bool IsStaticProtocolSelected => IPMode is null || IPMode == EIPMode.Static;
    public bool IsIPModeFieldSelected { get; set; }



    #region IPv4 Fields

    /// <summary>
    /// Address and mask share the one flag AreIPv4AddressFieldsSelected, so they are selected
    /// together and written together as a single IPv4AddressDTO.
    /// </summary>
    [CsvField(AllowedValues = "IPv4", SelectionFlagName = nameof(AreIPv4AddressFieldsSelected))]
    public string? IPv4Address { get; set; }
    public bool IsIPv4AddressValid => IPAddressValidityChecker.IsIPv4AddressValid(IPv4Address);

    [CsvField(AllowedValues = "IPv4", SelectionFlagName = nameof(AreIPv4AddressFieldsSelected))]
    public string? IPv4Mask { get; set; }
    /// <summary>
    /// The mask goes through the same IPv4 address check, so it passes whenever it parses as an
    /// IPv4 address.
    /// </summary>
    public bool IsIPv4MaskValid => IPAddressValidityChecker.IsIPv4AddressValid(IPv4Mask);

    public bool AreIPv4AddressFieldsSelected { get; set; }
    /// <summary>
    /// True when either address or mask is non-blank; whitespace-only text counts as blank.
    /// </summary>
    public bool AreIPv4SettingsDefined => !string.IsNullOrWhiteSpace(IPv4Address) || !string.IsNullOrWhiteSpace(IPv4Mask);


    [CsvField(AllowedValues = "IPv4")]
    public string? IPv4Gateway { get; set; }
    public bool IsIPv4GatewayFieldSelected { get; set; }
    /// <summary>
    /// An empty or null gateway counts as valid, so the gateway is optional; whitespace-only text
    /// is not caught here and goes to the checker.
    /// </summary>
    public bool IsIPv4GatewayValid => string.IsNullOrEmpty(IPv4Gateway) || IPAddressValidityChecker.IsIPv4AddressValid(IPv4Gateway);

    public List<string>? IPv4DnsAddresses { get; set; }

    #endregion //IPv4 Fields

    #region IPv6 Fields

    [CsvField(AllowedValues = "IPv6", SelectionFlagName = nameof(AreIPv6AddressFieldsSelected))]
    public string? IPv6Address { get; set; }
    public bool IsIPv6AddressValid => IPAddressValidityChecker.IsIPv6AddressValid(IPv6Address);

    [CsvField(AllowedValues = "integer (1-128)", SelectionFlagName = nameof(AreIPv6AddressFieldsSelected))]
    public int? IPv6PrefixLength { get; set; }
    /// <summary>
    /// Null fails, and so does any value outside 1 to 128: 0 and 129 are rejected, 64 passes.
    /// </summary>
    public bool IsIPv6PrefixValid => IPv6PrefixLength is not null && IPv6PrefixLength >= MIN_IPV6_PREFIX && IPv6PrefixLength <= MAX_IPV6_PREFIX;

    public bool AreIPv6AddressFieldsSelected { get; set; }
    /// <summary>
    /// Any prefix value, even an out-of-range one, makes the IPv6 settings count as defined.
    /// </summary>
    public bool AreIPv6SettingsDefined => !string.IsNullOrWhiteSpace(IPv6Address) || IPv6PrefixLength is not null;


    [CsvField(AllowedValues = "IPv6")]
    public string? IPv6Gateway { get; set; }
    public bool IsIPv6GatewayFieldSelected { get; set; }
    public bool IsIPv6GatewayValid => string.IsNullOrEmpty(IPv6Gateway) || IPAddressValidityChecker.IsIPv6AddressValid(IPv6Gateway);

    #endregion //IPv6 Fields

    #region AssociatedInterfaceNames

    public List<string>? AssociatedInterfaceNames { get; set; }

    #endregion

    #endregion //Editable Fields

    #region Methods

    /// <summary>
    /// Returns true whenever selection is not activated, because then every field takes part.
    /// </summary>
    public bool HasAnySelectedField()
        => !IsSelectionActivated
            || IsStateFieldSelected
            || IsLabelFieldSelected
            || IsIPModeFieldSelected
            || AreIPv4AddressFieldsSelected
            || IsIPv4GatewayFieldSelected
            || AreIPv6AddressFieldsSelected
            || IsIPv6GatewayFieldSelected;

    public IEnumerable<ValidationResult> Validate(IStringLocalizer localize)
    {
        // For a name "eth0" the prefix is "Network Interface eth0 : "; the whole prefixed text is
        // used as the localizer key.
        var prefix = !string.IsNullOrWhiteSpace(NetworkInterfaceName) ? $"Network Interface {NetworkInterfaceName} : " : string.Empty;

        #region Server Settings

        foreach (var validationResult in ValidateRequired(IsStateFieldSelected, State, nameof(State), "You must specify a valid state", (errorMessage, fieldId) =>
                                              new ValidationResult(localize[prefix + errorMessage], [fieldId])))
            yield return validationResult;

        foreach (var validationResult in ValidateRequired(IsIPModeFieldSelected, IPMode, nameof(IPMode), "You must specify a valid protocol", (errorMessage, fieldId) =>
                                              new ValidationResult(localize[prefix + errorMessage], [fieldId])))
            yield return validationResult;

        // Checked only in selection mode, where Increment spreads addresses across several
        // targets.
        if (IsSelectionActivated && Increment <= 0)
            yield return new(localize[prefix + "You must specify a positive increment value"], [nameof(Increment)]);

        #endregion //Server Settings

        #region IP Settings

        // A DHCP or other non-static mode ends validation here, skipping the address checks and
        // the final check that at least one setting is given.
        if (!IsStaticProtocolSelected)
            yield break;

        // When neither IPv6 address nor prefix is given the predicate is forced to true, so IPv6
        // may be left empty; filling in either one makes both the address and the prefix required.
        foreach (var validationResult in ValidateWithPredicate(AreIPv6AddressFieldsSelected,
                                             AreIPv6SettingsDefined ? IsIPv6AddressValid : true, nameof(IPv6Address),
                                             "You must specify a valid IPv6 address", (errorMessage, fieldId) =>
                                                 new ValidationResult(localize[prefix + errorMessage], [fieldId])))
            yield return validationResult;

        foreach (var validationResult in ValidateWithPredicate(AreIPv6AddressFieldsSelected,
                                             AreIPv6SettingsDefined ? IsIPv6PrefixValid : true, nameof(IPv6PrefixLength),
                                             "You must specify a valid IPv6 prefix", (errorMessage, fieldId) =>
                                                 new ValidationResult(localize[prefix + errorMessage], [fieldId])))
            yield return validationResult;

        foreach (var validationResult in ValidateWithPredicate(IsIPv6GatewayFieldSelected, IsIPv6GatewayValid, nameof(IPv6Gateway),
                                             "You must specify a valid IPv6 gateway", (errorMessage, fieldId) =>
                                                 new ValidationResult(localize[prefix + errorMessage], [fieldId])))
            yield return validationResult;



        // Same pattern as IPv6: a blank address and a blank mask pass together, while filling in
        // one makes both the address and the mask be checked.
        foreach (var validationResult in ValidateWithPredicate(AreIPv4AddressFieldsSelected,
                                             AreIPv4SettingsDefined ? IsIPv4AddressValid : true, nameof(IPv4Address),
                                             "You must specify a valid IPv4 address", (errorMessage, fieldId) =>
                                                 new ValidationResult(localize[prefix + errorMessage], [fieldId])))
            yield return validationResult;

        foreach (var validationResult in ValidateWithPredicate(AreIPv4AddressFieldsSelected,
                                             AreIPv4SettingsDefined ? IsIPv4MaskValid : true, nameof(IPv4Mask),
                                             "You must specify a valid IPv4 mask", (errorMessage, fieldId) =>
                                                 new ValidationResult(localize[prefix + errorMessage], [fieldId])))
            yield return validationResult;

        foreach (var validationResult in ValidateWithPredicate(IsIPv4GatewayFieldSelected, IsIPv4GatewayValid, nameof(IPv4Gateway),
                                             "You must specify a valid IPv4 gateway", (errorMessage, fieldId) =>
                                                 new ValidationResult(localize[prefix + errorMessage], [fieldId])))
            yield return validationResult;

        #endregion //IP Settings

        // Only outside selection mode; with selection on, an interface with no addresses is
        // accepted. The error is tied to the Increment field name.
        if (!IsSelectionActivated && !AreIPv6SettingsDefined && !AreIPv4SettingsDefined)
            yield return new(localize[prefix + "You must specify at least one valid IPv4 or IPv6 setting"], [nameof(Increment)]);
    }

    public NetworkInterfaceUpdateRequestDTO GetUpdateRequestDTO(int? updateIndex)
    {
        // A selected but null Label is sent as an empty string, never null; a selected null IPMode
        // is sent as Static, and a missing IPv6 prefix is sent as 64. DNS addresses and associated
        // interface names are copied whatever the selection flags say.
        return new NetworkInterfaceUpdateRequestDTO
        {
            State = IsStateFieldSelected ? State : null,
            Label = IsLabelFieldSelected ? Label ?? string.Empty : null,
            IPv4Mode = IsIPModeFieldSelected ? IPModeFactory.GetIPv4Mode(IPMode ?? EIPMode.Static) : null,
            IPv4Addresses = !AreIPv4AddressFieldsSelected
                ? null
                : [new IPv4AddressDTO() { IPv4Address = GetIndexedIPAddress(IPv4Address!, updateIndex), IPv4Mask = IPv4Mask! }],
            IPv4Gateway = IsIPv4GatewayFieldSelected ? IPv4Gateway : null,
            IPv4DnsAddresses = IPv4DnsAddresses,

            IPv6Mode = IsIPModeFieldSelected ? IPModeFactory.GetIPv6Mode(IPMode ?? EIPMode.Static) : null,
            IPv6Addresses = !AreIPv6AddressFieldsSelected
                ? null
                : [new IPv6AddressDTO() { IPv6Address = GetIndexedIPAddress(IPv6Address!, updateIndex), IPv6PrefixLength = IPv6PrefixLength ?? DEFAULT_IPV6_PREFIX }],
            IPv6Gateway = IsIPv6GatewayFieldSelected ? IPv6Gateway : null,

            AssociatedInterfaceNames = AssociatedInterfaceNames
        };

        // With updateIndex 3 and Increment 2, the parsed address bytes go through three
        // IncrementIPAddress calls, each with step 2. A null, zero or negative index, or a blank
        // address, returns the input unchanged. A non-blank address that does not parse makes
        // IPAddress.Parse throw FormatException.
        string GetIndexedIPAddress(string startIPAddress, int? index)
        {
            if (index is null || index <= 0 || string.IsNullOrWhiteSpace(startIPAddress))
                return startIPAddress;

            var ipAsBytes = IPAddress.Parse(startIPAddress).GetAddressBytes();

            for (var i = 0; i < index.Value; i++)
                NetworkTools.IncrementIPAddress(ipAsBytes, Increment);

            // IPAddress picks IPv4 or IPv6 from the byte array length, so the same helper serves
            // both families.
            return new IPAddress(ipAsBytes).ToString();
        }
    }

    /// <summary>
    /// State and IPMode must be set, because their .Value throws InvalidOperationException when
    /// null. If an IPv6 address is given without a prefix, IPv6PrefixLength!.Value throws the same
    /// way.
    /// </summary>
    public CustomizableNetworkInterfaceDataDTO GetCustomizableNetworkInterfaceDataDTO()
    {
        return new CustomizableNetworkInterfaceDataDTO
        {
            Name = NetworkInterfaceName,
            State = State!.Value,
            Label = Label,

            IPv4Mode = IPModeFactory.GetIPv4Mode(IPMode!.Value),
            IPv4Addresses = !AreIPv4SettingsDefined ? [] : [new IPv4AddressDTO() { IPv4Address = IPv4Address!, IPv4Mask = IPv4Mask! }],
            IPv4Gateway = IPv4Gateway,
            IPv4DnsAddresses = IPv4DnsAddresses,

            IPv6Mode = IPModeFactory.GetIPv6Mode(IPMode!.Value),
            IPv6Addresses = !AreIPv6SettingsDefined ? [] : [new() { IPv6Address = IPv6Address!, IPv6PrefixLength = IPv6PrefixLength!.Value }],
            IPv6Gateway = IPv6Gateway,

            AssociatedInterfaceNames = AssociatedInterfaceNames
        };
    }

    /// <summary>
    /// Every selection flag stays false, so with selection activated nothing is selected until the
    /// caller sets the flags.
    /// </summary>
    public static NetworkInterfaceDataVM MapNetworkInterface(CustomizableNetworkInterfaceDataDTO customizableNetworkInterfaceDataDTO, bool isSelectionActivated)
    {
        var result = new NetworkInterfaceDataVM
        {
            IsSelectionActivated = isSelectionActivated,
            NetworkInterfaceName = customizableNetworkInterfaceDataDTO.Name,
            State = customizableNetworkInterfaceDataDTO.State!,
            Label = customizableNetworkInterfaceDataDTO.Label,
            IPMode = IPModeFactory.GetIPMode(customizableNetworkInterfaceDataDTO.IPv4Mode!, customizableNetworkInterfaceDataDTO.IPv6Mode!),

            AssociatedInterfaceNames = customizableNetworkInterfaceDataDTO.AssociatedInterfaceNames
        };

        // Only the first IPv4 entry is kept and any others are dropped; an empty list leaves
        // address and mask null. The list itself must not be null, because FirstOrDefault throws
        // ArgumentNullException on null.
        var ipv4 = customizableNetworkInterfaceDataDTO.IPv4Addresses!.FirstOrDefault();
        result.IPv4Address = ipv4?.IPv4Address;
        result.IPv4Mask = ipv4?.IPv4Mask;
        result.IPv4Gateway = customizableNetworkInterfaceDataDTO.IPv4Gateway;
        result.IPv4DnsAddresses = customizableNetworkInterfaceDataDTO.IPv4DnsAddresses;

        // As with IPv4, only the first IPv6 entry is kept, and an empty list leaves address and
        // prefix null.
        var ipv6 = customizableNetworkInterfaceDataDTO.IPv6Addresses!.FirstOrDefault();
        result.IPv6Address = ipv6?.IPv6Address;
        result.IPv6PrefixLength = ipv6?.IPv6PrefixLength;
        result.IPv6Gateway = customizableNetworkInterfaceDataDTO.IPv6Gateway;


        return result;
    }

    #endregion //Methods
}
