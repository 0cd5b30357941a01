/*
 * Roaming status for one wireless interface. The device sends its top access points as
 * pipe-separated strings in TopAccessPoints. DeductAccessPoints turns them into
 * RoamingAccessPointItem objects in TopParsedAccessPoints, which is excluded from JSON and stays
 * null until that method runs.
 */
using Allanor.WaveManager.Shared.Enums;
using System.Text.Json.Serialization;

namespace Allanor.WaveManager.MqttData.Statuses
{
    public class RoamingStatus : BaseStatus
    {
        #region Properties

        public string? WirelessInterfaceName { get; set; }
        public List<string>? TopAccessPoints { get; set; }
        public int CompatibleAccessPointsNumber { get; set; }
        public int IncompatibleAccessPointsNumber { get; set; }
        [JsonIgnore] public List<RoamingAccessPointItem>? TopParsedAccessPoints { get; set; }
        #endregion

        #region Public methods

        /// <summary>
        /// Rebuilds the list from scratch on each call, so a second call does not add duplicates. A
        /// null TopAccessPoints leaves an empty list.
        /// </summary>
        public void DeductAccessPoints()
        {
            TopParsedAccessPoints = new List<RoamingAccessPointItem>();

            if (TopAccessPoints != null)
            {
                foreach (string raw in TopAccessPoints)
                {
                    string[] parts = raw.Split('|');

                    // Only strings with exactly eight fields are kept; any other count is skipped
                    // without notice. Example: "b1|?|36|-60|70|-95|35|N/A" gives type Unknown,
                    // channel 36, signal -60 and throughput null.
                    if (parts.Length == 8)
                    {
                        TopParsedAccessPoints.Add(new RoamingAccessPointItem
                        {
                            BSsid = parts[0],
                            Type = Enum.TryParse(parts[1], out ERoamingType type) ? type : ERoamingType.Unknown,
                            Channel = int.TryParse(parts[2], out int chan) ? chan : -1,
                            Signal_dBm = ParseNullableInt(parts[3]),
                            SignalQuality = ParseNullableInt(parts[4]),
                            Noise_dBm = ParseNullableInt(parts[5]),
                            SNR = ParseNullableInt(parts[6]),
                            Throughput_KBps = ParseNullableInt(parts[7])
                        });
                    }
                }
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Empty text or "N/A" in any case gives null, while text that is present but not an
        /// integer gives 0. For example, "n/a" becomes null and "abc" becomes 0.
        /// </summary>
        private static int? ParseNullableInt(string value)
        {
            if (string.IsNullOrEmpty(value) || value.Equals("N/A", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            return int.TryParse(value, out var result) ? result : 0;
        }
        #endregion
    }
}
