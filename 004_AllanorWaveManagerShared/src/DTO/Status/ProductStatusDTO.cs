/*
 * Aggregates one product's detection, state, warning, GNSS and storage status, and strips out
 * whatever the product's license level does not cover. DeductProductStatusDataUsingProductLicense
 * asks the licensed feature manager about four features, one after another and each on its own.
 * For each feature that is not authorized, it resets the matching fields to empty, None, null,
 * false or a fresh storage status. Callers should run it after the DTO is filled and before it is
 * sent.
 */
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.LicensedFeatureManagers;

namespace Allanor.WaveManager.Shared.DTO.Status;

public class ProductStatusDTO
{
    public string ProductId { get; set; }
    public string DefaultIPAddress { get; set; } = string.Empty;
    public DateTime? LastDetectionDateTime_Utc { get; set; }
    public EProductState State { get; set; }
    public EProductConfigurationState ConfigurationStates { get; set; }
    public EProductWarningState WarningStates { get; set; }
    public GnssStatusDTO? GnssStatus { get; set; }
    public bool IsGnssStatusAutoDefined { get; set; }
    public ProductStorageStatusDTO ProductStorageStatus { get; set; } = new();
    public DateTime LastUpdateDateTime_Utc { get; set; }

    public void DeductProductStatusDataUsingProductLicense(ILicensedFeatureManager licensedFeatureManager, ELicenseLevel productLicenseLevel)
    {
        if (!licensedFeatureManager.IsFeatureAuthorized(productLicenseLevel, ELicensedFeature.HANDLE_PRODUCT_STATE))
        {
            DefaultIPAddress = string.Empty;
            State = EProductState.None;
        }
        if (!licensedFeatureManager.IsFeatureAuthorized(productLicenseLevel, ELicensedFeature.HANDLE_PRODUCT_CONFIGURATION_STATE))
        {
            ConfigurationStates = EProductConfigurationState.None;
            WarningStates = EProductWarningState.None;
        }
        if (!licensedFeatureManager.IsFeatureAuthorized(productLicenseLevel, ELicensedFeature.HANDLE_PRODUCT_STATUSES))
        {
            GnssStatus = null;
            IsGnssStatusAutoDefined = false;
        }
        if (!licensedFeatureManager.IsFeatureAuthorized(productLicenseLevel, ELicensedFeature.HANDLE_PRODUCT_STORAGE))
        {
            // A new instance, rather than null, keeps ProductStorageStatus non-null for consumers,
            // the same as its initializer.
            ProductStorageStatus = new();
        }
    }
}
