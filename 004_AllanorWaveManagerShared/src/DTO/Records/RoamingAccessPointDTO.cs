/*
 * Gives a roaming access point a chart color: a set color is kept, otherwise one is derived from
 * the BSSID via SHA-256, so one BSSID always maps to the same color across machines.
 */
using Allanor.WaveManager.Shared.Enums;
using System.Security.Cryptography;
using System.Text;

namespace Allanor.WaveManager.Shared.DTO.Records
{
    public class RoamingAccessPointDTO
    {
        public const string DEFAULT_CHART_COLOR = "#5C5C5C";

        #region Methods

        public static string GetColorFromBssid(string bssid)
        {
            if (string.IsNullOrEmpty(bssid))
                return DEFAULT_CHART_COLOR;

            // Normalizing first makes " AA:BB" and "aa:bb" hash to the same color.
            bssid = bssid.Trim().ToLowerInvariant();

            // SHA256 = stable on tous les PC / OS
            using var sha = SHA256.Create();
            byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(bssid));

            // On prend 2 bytes seulement (simple + rapide)
            ushort val = BitConverter.ToUInt16(hash, 0);

            int hueSteps = 24;
            // The two-byte value modulo 24 picks a step of 15 degrees, so hue runs 0 to 345; e.g.
            // val 50 gives step 2, hue 30.
            double hue = (val % hueSteps) * (360.0 / hueSteps);

            float s = 0.70f; // saturation
            float v = 0.95f; // luminosité

            var (r, g, b) = HsvToRgb(hue, s, v);

            return $"#{r:X2}{g:X2}{b:X2}";
        }

        private static (int r, int g, int b) HsvToRgb(double h, double s, double v)
        {
            double c = v * s;
            double x = c * (1 - Math.Abs((h / 60.0) % 2 - 1));
            double m = v - c;

            double r = 0, g = 0, b = 0;

            if (h < 60) { r = c; g = x; }
            else if (h < 120) { r = x; g = c; }
            else if (h < 180) { g = c; b = x; }
            else if (h < 240) { g = x; b = c; }
            else if (h < 300) { r = x; b = c; }
            else { r = c; b = x; }

            // Each channel is shifted by m and scaled to 0–255; for hue 0, s 0.7, v 0.95: c 0.665,
            // m 0.285, so red 242, green and blue 73.
            int rr = (int)Math.Round((r + m) * 255);
            int gg = (int)Math.Round((g + m) * 255);
            int bb = (int)Math.Round((b + m) * 255);

            return (rr, gg, bb);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Type of access point data read (top access points, neighbor access points, etc.)
        /// </summary>
        public ERoamingType Type { get; set; }
        /// <summary>
        /// BSSID of the access point
        /// </summary>
        public string? BSsid { get; set; }
        /// <summary>
        /// Chart color date (by category)
        /// </summary>
        private string? _bssidChartColort;
        public string BSsidChartColor
        {
            get
            {
                // An empty stored color falls back to the BSSID-derived one, so the getter never
                // returns an empty string.
                if (string.IsNullOrEmpty(_bssidChartColort)) return GetColorFromBssid(BSsid!);
                else return _bssidChartColort;
            }
            set
            {
                // An empty value stores the color derived from the current BSSID, so a later BSSID
                // change won't alter it.
                if (string.IsNullOrEmpty(value)) _bssidChartColort = GetColorFromBssid(BSsid!);
                else _bssidChartColort = value;
            }
        }
        /// <summary>
        /// Received access point signal strength
        /// </summary>
        public int? Signal_dBm { get; set; }

        #endregion
    }
}
