using System.Text.RegularExpressions;

namespace Allanor.WaveManager.Client.Helpers
{
    public static class SerialNumberHelper
    {
        /// <summary>
        /// The pattern is five decimal digits followed by three hex digits, case-insensitive.
        /// </summary>
        private static readonly Regex SerialNumberRegex = new Regex(@"^[0-9]{5}[0-9a-fA-F]{3}$", RegexOptions.Compiled);

        /// <summary>
        /// Checks if a serial number follows the format rules:
        /// - Total length: 8
        /// - First 5 characters: numeric (0–9), year then week
        /// - Last 3 characters: hex, converted to decimal must be between 1 and 4095
        /// </summary>
        public static bool IsValidSerialNumber(string serialNumber)
        {
            // Null, blank or wrong-length input is rejected before the regex runs.
            if (string.IsNullOrWhiteSpace(serialNumber) || serialNumber.Length != 8)
                return false;

            if (!SerialNumberRegex.IsMatch(serialNumber))
                return false;

            // Extract parts
            string hexPart = serialNumber.Substring(5, 3);

            // Check chronological sanity (year above 10, week between 1 and 999)
            int year = int.Parse(serialNumber.Substring(0, 2));
            // The first two digits are the year and the next three are the week. For example,
            // "24023A1F" gives year 24 and week 23.
            int week = int.Parse(serialNumber.Substring(2, 3));
            // Years 00 through 10 are rejected, and week 000 is rejected.
            if (year <= 10 || week < 1 || week > 999) // 53 for official and 999 to allow manual programming
                return false;

            // Validate hex part <= 4095 (0x0FFF)
            if (int.TryParse(hexPart, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out int hexValue))
            {
                // A hex part of "000" is rejected. For example, "A1F" is 2591 and passes.
                if (hexValue < 1 || hexValue > 4095)
                    return false;
            }
            else
            {
                return false;
            }

            return true;
        }
    }
}
