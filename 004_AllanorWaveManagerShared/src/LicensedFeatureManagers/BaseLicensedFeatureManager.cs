/*
 * Supplies the two checks of ILicensedFeatureManager for every concrete manager: license
 * authorization, which asks the subclass for a feature's minimum level, and protocol support,
 * which compares the product's version with the feature's minimum version.
 */
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;

namespace Allanor.WaveManager.Shared.LicensedFeatureManagers
{
    public abstract class BaseLicensedFeatureManager : ILicensedFeatureManager
    {
        public bool IsFeatureAuthorized(
            ELicenseLevel productLicenseLevel,
            ELicensedFeature feature)
        {
            var minRequiredLicense = GetMinimumFeatureLicenseLevel(feature);
            // Compares the underlying enum values, so the result depends on the declaration order
            // of the ELicenseLevel members.
            return productLicenseLevel >= minRequiredLicense;
        }

        public bool IsFeatureSupported(string producProtocolVersion, ELicensedFeature feature)
        {
            try
            {
                while (producProtocolVersion.Split('.').Length < 4)
                    producProtocolVersion += ".0";

                if (System.Version.TryParse(producProtocolVersion, out var yaProtocolVersion))
                {
                    return yaProtocolVersion >= feature.GetMinVersion();
                }
                else
                {
                    // More than four components or non-numeric parts fail TryParse, and the
                    // feature is reported unsupported.
                    Console.WriteLine("Invalid protocol version " + producProtocolVersion);
                    return false;
                }
            }
            catch (Exception exc)
            {
                // A null version throws on Split and ends here, also reporting unsupported.
                Console.WriteLine("Error  " + exc.Message);
                return false;
            }
        }

        public abstract ELicenseLevel GetMinimumFeatureLicenseLevel(ELicensedFeature feature);
    }
}
