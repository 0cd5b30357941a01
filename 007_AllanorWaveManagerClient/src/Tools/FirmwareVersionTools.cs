/*
 * Compares dotted version strings numerically, returning negative, zero or positive, as
 * Version.CompareTo does.
 */
namespace Allanor.WaveManager.Client.Tools
{
    /// <summary>
    /// Version compare tools
    /// </summary>
    public static class FirmwareVersionTools
    {

        public static int CompareVersions(string version1, string version2)
        {
            Version v1 = ParseVersion(version1);
            Version v2 = ParseVersion(version2);

            return v1.CompareTo(v2);
        }

        private static Version ParseVersion(string version)
        {
            if (string.IsNullOrWhiteSpace(version))
                return new Version(0, 0, 0, 0);

            version = version.Trim();

            // Everything from '@' on is dropped, so "1.2@x" compares as 1.2.0.0.
            var atIndex = version.IndexOf('@');
            if (atIndex >= 0)
                version = version.Substring(0, atIndex);

            var parts = version
                .Split('.')
                .Select(p => int.TryParse(p, out var n) ? n : 0)
                .ToList();

            while (parts.Count < 4)
                parts.Add(0);

            return new Version(parts[0], parts[1], parts[2], parts[3]);
        }
    }
}
