/*
 * Stores a minimum version for an enum member, which GetMinVersion reads back.
 */
namespace Allanor.WaveManager.Shared.Extensions
{
    public class MinVersionAttribute : Attribute
    {
        public Version MinVersion { get; }

        public MinVersionAttribute(string version)
        {
            MinVersion = NormalizeVersion(version);
        }

        private Version NormalizeVersion(string version)
        {
            try
            {
                while (version.Split('.').Length < 4)
                {
                    version += ".0";
                }
                return new Version(version);
            }
            catch (Exception)
            {
                return new Version();
            }
        }
    }
}
