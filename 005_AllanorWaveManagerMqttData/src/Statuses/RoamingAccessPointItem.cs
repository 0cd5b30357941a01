/*
 * One parsed access-point entry from a roaming scan. GetNullRoamingAccessPointItem builds a
 * placeholder for a given BSSID with the default type and channel and every measurement null.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.MqttData.Statuses
{
    public class RoamingAccessPointItem
    {
        #region Constants
        /// <summary>
        /// These values match the literal fallbacks that RoamingStatus.DeductAccessPoints uses when
        /// the type or channel field fails to parse.
        /// </summary>
        public const ERoamingType DEFAULT_ROAMING_TYPE = ERoamingType.Unknown;
        public const int DEFAULT_ROAMING_CHANNEL = -1;
        #endregion

        #region Properties

        public string? BSsid { get; set; }
        public ERoamingType Type { get; set; }
        public int Channel { get; set; }
        /// <summary>
        /// The measurements are nullable so that an empty or "N/A" field, which ParseNullableInt
        /// turns into null, stays distinct from a real 0.
        /// </summary>
        public int? Signal_dBm { get; set; }
        public int? SignalQuality { get; set; }
        public int? Noise_dBm { get; set; }
        public int? SNR { get; set; }
        public int? Throughput_KBps { get; set; }
        #endregion

        #region Static methods

        public static RoamingAccessPointItem GetNullRoamingAccessPointItem(string bSsid)
        {
            return new RoamingAccessPointItem()
            {
                BSsid = bSsid,
                Type = DEFAULT_ROAMING_TYPE,
                Channel = DEFAULT_ROAMING_CHANNEL,
                Signal_dBm = null,
                SignalQuality = null,
                Noise_dBm = null,
                SNR = null,
                Throughput_KBps = null
            };
        }
        #endregion
    }
}
