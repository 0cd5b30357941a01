/*
 * Describes one wireless configuration: the physical interface it belongs to, its name, its role,
 * its SSID, and its security mode and key. PhysicalInterfaceName is a plain string that nothing
 * here checks.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.MqttData.ConfigurationDatas
{
    public class WirelessConfiguration
    {
        public string?                      PhysicalInterfaceName   { get; set; }
        public string?                      Name                    { get; set; }
        public EWirelessRole?               Role                    { get; set; }
        public string?                      Ssid                    { get; set; }
        public EWirelessSecurityMode?       SecurityMode            { get; set; }
        public string?                      SecurityKey             { get; set; }
    }
}
