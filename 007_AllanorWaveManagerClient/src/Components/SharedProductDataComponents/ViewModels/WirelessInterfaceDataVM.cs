/*
 * View model for one wireless interface, holding role, SSID and security settings, each paired
 * with a selection flag. Validate passes each flag and value to base-class helpers.
 * GetUpdateRequestDTO sends the selected values and nulls the rest. MapWirelessInterface and
 * GetCustomizableWirelessInterfaceDataDTO convert from and to the customizable DTO.
 */
using Allanor.WaveManager.Client.Components.SharedProductDataComponents.Attributes;
using Allanor.WaveManager.Shared.DTO.CustomizableData;
using Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;
using Allanor.WaveManager.Shared.Enums;
using Microsoft.Extensions.Localization;
using System.ComponentModel.DataAnnotations;


namespace Allanor.WaveManager.Client.Components.SharedProductDataComponents.ViewModels
{
    public class WirelessInterfaceDataVM : BaseProductItemDataVM
    {
        public string WirelessInterfaceName { get; set; } = string.Empty;
        public string WirelessElementName { get; set; } = string.Empty;

        public const string CSV_TARGET_TYPE = "WirelessInterface";

        public override string GetCsvTargetType() => CSV_TARGET_TYPE;

        //
        // Role
        //
        [CsvField] public EWirelessRole? Role { get; set; } = null;
        public bool IsRoleFieldSelected { get; set; } = false;

        //
        // Security
        //
        [CsvField(AllowedValues = "string (1-32 chars)")] public string? Ssid { get; set; } = null;
        public bool IsSsidFieldSelected { get; set; } = false;
        /// <summary>
        /// Rejects null and whitespace-only SSIDs and accepts 1 to 32 characters, so a 33-character
        /// SSID fails.
        /// </summary>
        public bool IsSsidValid => !string.IsNullOrWhiteSpace(Ssid) && Ssid.Length >= 1 && Ssid.Length <= 32;
        [CsvField] public EWirelessSecurityMode? SecurityMode { get; set; } = null;
        public bool IsSecurityModeFieldSelected { get; set; } = false;
        [CsvField(AllowedValues = "string (8-63 chars)")] public string? SecurityKey { get; set; } = null;
        public bool IsSecurityKeyFieldSelected { get; set; } = false;
        /// <summary>
        /// When security is disabled any key passes. Otherwise the key must not be all whitespace
        /// and must have 8 to 63 characters, so a 7-character key fails.
        /// </summary>
        public bool IsSecurityKeyValid => !IsSecurityEnabled || (!string.IsNullOrWhiteSpace(SecurityKey) && SecurityKey.Length >= 8 && SecurityKey.Length <= 63);
        /// <summary>
        /// A null SecurityMode counts as enabled, since null differs from NONE, so the key length
        /// check then applies.
        /// </summary>
        public bool IsSecurityEnabled => SecurityMode != EWirelessSecurityMode.NONE;

        /// <summary>
        /// With selection turned off every field counts as in scope and this returns true.
        /// Otherwise at least one field flag must be set.
        /// </summary>
        public bool HasAnySelectedField() => !IsSelectionActivated || IsRoleFieldSelected || IsSsidFieldSelected || IsSecurityModeFieldSelected || IsSecurityKeyFieldSelected;

        /// <summary>
        /// Results are yielded lazily in the order role, SSID, security mode, security key, and
        /// nothing is checked until the sequence is enumerated.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(
            IStringLocalizer localize)
        {
            // The prefix becomes part of the localizer lookup key, so messages for a named
            // interface are looked up with that interface name included.
            var prefix = !string.IsNullOrWhiteSpace(WirelessInterfaceName) ? $"Wireless Interface {WirelessInterfaceName} : " : string.Empty;

            // Each result lists the property name as its member name, which ties the message to
            // the matching field.
            ValidationResult ToResult(string errorMessage, string fieldId) => new(localize[prefix + errorMessage], [fieldId]);

            //
            // Role
            //
            foreach (var value in ValidateRequired(
                IsRoleFieldSelected,
                Role,
                nameof(Role),
                $"You must specify a valid role",
                ToResult))

                yield return value;

            //
            // Security
            //
            foreach (var value in ValidateWithPredicate(
                IsSsidFieldSelected,
                IsSsidValid,
                nameof(Ssid),
                $"You must specify a valid SSID",
                ToResult))

                yield return value;

            foreach (var value in ValidateRequired(
                IsSecurityModeFieldSelected,
                SecurityMode,
                nameof(SecurityMode),
                $"You must specify a valid security mode",
                ToResult))

                yield return value;

            foreach (var value in ValidateWithPredicate(
                IsSecurityKeyFieldSelected,
                IsSecurityKeyValid,
                nameof(SecurityKey),
                "You must specify a valid security key (security key must be between 8 and 63 characters)",
                ToResult))

                yield return value;
        }

        /// <summary>
        /// Fields whose selection flag is off become null in the request, so only selected fields
        /// carry values.
        /// </summary>
        public WirelessInterfaceUpdateRequestDTO GetUpdateRequestDTO() => new()
        {
            Role = IsRoleFieldSelected ? Role : null,
            Ssid = IsSsidFieldSelected ? Ssid : null,
            SecurityMode = IsSecurityModeFieldSelected ? SecurityMode : null,
            SecurityKey = IsSecurityKeyFieldSelected ? SecurityKey : null
        };

        /// <summary>
        /// Role and SecurityMode must be non-null here: casting a null nullable enum to its enum
        /// type throws InvalidOperationException.
        /// </summary>
        public CustomizableWirelessInterfaceDataDTO GetCustomizableWirelessInterfaceDataDTO() => new()
        {
            Name = WirelessInterfaceName,
            PhysicalInterfaceName = WirelessElementName,
            Role = (EWirelessRole) Role!,
            Ssid = Ssid,
            SecurityMode = (EWirelessSecurityMode) SecurityMode!,
            SecurityKey = SecurityKey,
        };

        /// <summary>
        /// Copies the DTO fields and records whether per-field selection is active, while every
        /// field selection flag starts as false.
        /// </summary>
        public static WirelessInterfaceDataVM MapWirelessInterface(CustomizableWirelessInterfaceDataDTO wi, bool isSelectionActivated) => new()
        {
            IsSelectionActivated = isSelectionActivated,

            WirelessInterfaceName = wi.Name,
            WirelessElementName = wi.PhysicalInterfaceName,
            Role = wi.Role,
            Ssid = wi.Ssid,
            SecurityMode = wi.SecurityMode,
            SecurityKey = wi.SecurityKey,
        };
    }
}
