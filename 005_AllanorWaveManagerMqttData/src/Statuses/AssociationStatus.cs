/*
 * Status of one client associated to a wireless interface, with its SSID, BSSID, channel, signal,
 * noise and SNR readings, and the client MAC address.
 */
using Allanor.WaveManager.Shared.Tools;
using System.Text.Json.Serialization;

namespace Allanor.WaveManager.MqttData.Statuses
{
    public class AssociationStatus : BaseStatus
    {
        public string? WirelessInterfaceName { get; set; }
        public string? Ssid { get; set; }
        public string? BSsid { get; set; }
        public int Channel { get; set; }
        public int Signal_dBm { get; set; }
        /// <summary>
        /// With DynamicStatusValueConverter, a JSON "N/A" string becomes null and a JSON number is
        /// read as an int.
        /// </summary>
        [JsonConverter(typeof(DynamicStatusValueConverter))]
        public int? SignalQuality { get; set; }
        public int Noise_dBm { get; set; }
        public int SNR { get; set; }
        public string? ClientMACAddress {  get; set; }
    }
}
