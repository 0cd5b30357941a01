/*
 * Names the wireless interface to scan with.
 */
namespace Allanor.WaveManager.MqttData.Actions
{
    public class WiFiScanRequestData : IActionRequestData
    {
        public string? WirelessInterfaceName   { get; set; }
    }
}
