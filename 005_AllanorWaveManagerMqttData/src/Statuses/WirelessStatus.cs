/*
 * Status of one wireless interface: connection state, BSSID, channel layout, associated client
 * count and radio measurements.
 */
using Allanor.WaveManager.Shared.Enums;
using System.Text.Json.Serialization;

namespace Allanor.WaveManager.MqttData.Statuses
{
    public class WirelessStatus : BaseStatus
    {
        #region Properties

        public string? WirelessInterfaceName { get; set; }
        public EConnectionState ConnectionState { get; set; }
        public string? BSsid { get; set; }
        public EChannelWidth ChannelWidth { get; set; }
        public int PrimaryChannel { get; set; }
        public int? PrimaryWideSegment { get; set; }
        public int? SecondaryWideSegment { get; set; }
        /// <summary>
        /// Fields marked with DynamicStatusValueConverter accept either a JSON number or the string
        /// "N/A", which becomes null. Signal_dBm, PrimaryChannel, PrimaryWideSegment and
        /// SecondaryWideSegment use default handling, so an "N/A" there fails deserialization of
        /// the whole record.
        /// </summary>
        [JsonConverter(typeof(DynamicStatusValueConverter))]
        public int? SecondaryChannel { get; set; }
        public int AssociatedClientsNumber { get; set; }
        public int Signal_dBm { get; set; }
        [JsonConverter(typeof(DynamicStatusValueConverter))]
        public int? SignalQuality { get; set; }
        [JsonConverter(typeof(DynamicStatusValueConverter))]
        public int? Noise_dBm { get; set; }
        [JsonConverter(typeof(DynamicStatusValueConverter))]
        public int? SNR { get; set; }
        [JsonConverter(typeof(DynamicStatusValueConverter))]
        public int? Throughput_KBps { get; set; }

        #endregion
    }
}
