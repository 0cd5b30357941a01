/*
 * Describes one entry seen during a Wi-Fi scan, as listed in GetWiFiScanDataResultDTO.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Shared.DTO.Actions
{
    public class WiFiScanItemDTO
    {
        public string WirelessInterfaceName { get; set; }
        public EWirelessRole Role { get; set; }
        public string Ssid { get; set; }
        public string BSsid { get; set; }

        public EWirelessSecurityMode SecurityMode { get; set; }

        public int ChannelWidth { get; set; }

        public int Channel { get; set; }

        /// <summary>
        /// Unlike the integer Channel, the frequency is a double expressed in GHz.
        /// </summary>
        public double Frequency_GHz { get; set; }

        /// <summary>
        /// Signal strength in dBm, so readings are normally negative numbers.
        /// </summary>
        public int Signal_dBm { get; set; }
    }
}
