/*
 * Holds the measurements of one access point seen during roaming, along with a key that identifies
 * it.
 */
using Allanor.WaveManager.Shared.Enums;
using System.Text.Json.Serialization;

namespace Allanor.WaveManager.Data.Models.RoamingDatas
{
    public class RoamingAccessPointData
    {
        public string BSsid { get; set; }
        public ERoamingType Type { get; set; }
        public int Channel { get; set; }
        public int? Signal_dBm { get; set; }
        public int? SignalQuality { get; set; }
        public int? Noise_dBm { get; set; }
        public int? SNR { get; set; }
        public int? Throughput_KBps { get; set; }

        /// <summary>
        /// Not serialized. The key joins BSsid and the enum name of Type, so BSsid "X" with Type T
        /// gives "X-T", and the same BSSID seen under two types yields two keys.
        /// </summary>
        [JsonIgnore]
        public string UniqueId => $"{BSsid}-{Type}";
    }
}
