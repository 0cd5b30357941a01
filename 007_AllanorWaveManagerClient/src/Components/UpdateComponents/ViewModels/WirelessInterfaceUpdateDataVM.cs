using Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Client.Components.UpdateComponents.ViewModels
{
    /// <summary>
    /// Tracks, for each wireless interface setting, whether it is selected and its new value.
    /// </summary>
    public class WirelessInterfaceUpdateDataVM
    {
        /// <summary>
        /// Gets and sets if the role should be applied.
        /// </summary>
        public bool IsRoleFieldSelected { get; set; } = false;

        /// <summary>
        /// Gets or sets the wireless interface new Role.
        /// </summary>
        public EWirelessRole? Role { get; set; }



        /// <summary>
        /// Gets and sets if the new Ssid should be applied.
        /// </summary>
        public bool IsSsidFieldSelected { get; set; } = false;

        /// <summary>
        /// Gets or sets the wireless interface new Ssid.
        /// </summary>
        public string? Ssid { get; set; }



        /// <summary>
        /// Gets and sets if the new security mode should be applied.
        /// </summary>
        public bool IsSecurityModeFieldSelected { get; set; } = false;

        /// <summary>
        /// Gets or sets the wireless interface new SecurityMode.
        /// </summary>
        public EWirelessSecurityMode? SecurityMode { get; set; }



        /// <summary>
        /// Gets and sets if the new security key should be applied.
        /// </summary>
        public bool IsSecurityKeyFieldSelected { get; set; } = false;

        /// <summary>
        /// Gets or sets the wireless interface new SecurityKey.
        /// </summary>
        public string? SecurityKey { get; set; }


        /// <summary>
        /// Checks if any field has been selected for update.
        /// </summary>
        /// <returns>
        /// True if any field has been selected for update, false otherwise.
        /// </returns>
        public bool HasAnySelectedUpdateField()
            => IsRoleFieldSelected || IsSsidFieldSelected || IsSecurityModeFieldSelected || IsSecurityKeyFieldSelected;

        /// <summary>
        /// Gets the DTO associated to the modifications. The selected fields of the ViewModel are included.
        /// </summary>
        /// <returns>The UpdateDTO of the ViewModel.</returns>
        public WirelessInterfaceUpdateRequestDTO GetUpdateRequestDTO()
        {
            // Unselected fields map to null. A selected Ssid or SecurityKey left empty is also
            // sent as null, unlike the network interface label, which becomes an empty string.
            return new WirelessInterfaceUpdateRequestDTO
            {
                Role = IsRoleFieldSelected ? Role : null,
                Ssid = IsSsidFieldSelected ? Ssid : null,
                SecurityMode = IsSecurityModeFieldSelected ? SecurityMode : null,
                SecurityKey = IsSecurityKeyFieldSelected ? SecurityKey : null,
            };
        }
    }
}
