/*
 * Editable settings of a wireless interface, tied to its radio by PhysicalInterfaceName: its role,
 * SSID and security mode with key.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Shared.DTO.CustomizableData
{
    public class CustomizableWirelessInterfaceDataDTO
    {
        public string PhysicalInterfaceName { get; set; }
        public string Name { get; set; }
        public EWirelessRole Role { get; set; }
        public string Ssid { get; set; }
        public EWirelessSecurityMode SecurityMode { get; set; }
        public string SecurityKey { get; set; }
    }
}
