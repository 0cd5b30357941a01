/*
 * Holds the editable settings of one wireless interface: the physical interface it sits on, its
 * name, role, SSID, and security mode with its key.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Data.Models.CustomizableData;
public class CustomizableWirelessInterfaceData 
{
    public string PhysicalInterfaceName { get; set; }
    public string Name { get; set; }
    public EWirelessRole Role { get; set; }
    public string Ssid { get; set; }
    public EWirelessSecurityMode SecurityMode { get; set; }
    public string SecurityKey { get; set; }
    
}
