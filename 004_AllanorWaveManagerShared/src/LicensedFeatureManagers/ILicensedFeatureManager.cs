using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Shared.LicensedFeatureManagers
{
    /// <summary>
    /// License level and protocol version are checked by separate methods, so a feature can be
    /// allowed by one and not the other. The protocol version is passed as a string, and
    /// GetMinimumFeatureLicenseLevel gives the lowest level that grants a feature.
    /// </summary>
    public interface ILicensedFeatureManager
    {
        /// <summary>
        /// Define if a feature is authorized for the given product license level
        /// </summary>
        /// <param name="productLicenseLevel"></param>
        /// <param name="feature"></param>
        /// <returns></returns>
        bool IsFeatureAuthorized(ELicenseLevel productLicenseLevel, ELicensedFeature feature);

        /// <summary>
        /// Define if a feature is supported for a product version
        /// </summary>
        /// <param name="producProtocolVersion"></param>
        /// <param name="feature"></param>
        /// <returns></returns>
        bool IsFeatureSupported(string producProtocolVersion, ELicensedFeature feature);

        /// <summary>
        /// Returns minimum license level needed to get given feature
        /// </summary>
        /// <param name="feature"></param>
        /// <returns></returns>
        ELicenseLevel GetMinimumFeatureLicenseLevel(ELicensedFeature feature);
    }
}
