/*
 * Checks LocalLicensedFeatureManager against two separate gates: a feature is authorized once the
 * license level reaches the feature's minimum level, and supported once the product's protocol
 * version reaches the feature's minimum version.
 */
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.LicensedFeatureManagers;
using Xunit;

namespace Allanor.WaveManager.Tests.Shared;

public class LicensedFeatureTests
{
    /// <summary>
    /// xUnit creates a new instance of the test class for each fact, so every test gets its own
    /// manager and no state carries over between tests.
    /// </summary>
    private readonly ILicensedFeatureManager _manager = new LocalLicensedFeatureManager();

    [Fact]
    public void FeatureIsAuthorizedFromItsMinimumLicenseLevelUp()
    {
        Assert.True(_manager.IsFeatureAuthorized(ELicenseLevel.Inactive, ELicensedFeature.HANDLE_PRODUCT_STATE));
        Assert.False(_manager.IsFeatureAuthorized(ELicenseLevel.Basic, ELicensedFeature.HANDLE_REBOOT_PRODUCT_ACTION));
        Assert.True(_manager.IsFeatureAuthorized(ELicenseLevel.Advanced, ELicensedFeature.HANDLE_REBOOT_PRODUCT_ACTION));
    }

    [Fact]
    public void FeatureIsSupportedFromItsMinimumProtocolVersionUp()
    {
        Assert.False(_manager.IsFeatureSupported("1.0.9", ELicensedFeature.HANDLE_RUN_PING_TEST_DATA_ACTION));
        Assert.True(_manager.IsFeatureSupported("1.1", ELicensedFeature.HANDLE_RUN_PING_TEST_DATA_ACTION));
        Assert.True(_manager.IsFeatureSupported("0.1", ELicensedFeature.HANDLE_PRODUCT_STATE));
        // A version string with no numeric parts makes IsFeatureSupported return false rather than
        // throw.
        Assert.False(_manager.IsFeatureSupported("one.two", ELicensedFeature.HANDLE_PRODUCT_STATE));
    }
}
