/*
 * Wireless interface update: role, SSID, security mode and key for the interface identified by
 * Name, each value nullable.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.MqttData.Updates
{
    public class WirelessInterfaceUpdateRequestData
    {
        #region Properties

        public string? Name { get; set; }
        public EWirelessRole? Role { get; set; }
        public string? Ssid { get; set; }
        public EWirelessSecurityMode? SecurityMode { get; set; }
        public string? SecurityKey { get; set; }
        #endregion
    }
}
