/*
 * Lists the configurable dashboard widgets. Each member pairs a stored number with three
 * attributes: a label from Description, a view name from DashboardView and a layout class string
 * from DashboardColumnGrid. Product members use 1–11, WiFi members 100–105 and license-related
 * members 200–202, so the number block also tells the groups apart. Every value is written out, so
 * declaration order does not change any number. Enum.GetValues returns members sorted by value,
 * which puts 1–11 first even though 5–11 are declared last.
 */
using Allanor.WaveManager.Shared.Extensions;
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

public enum EDashboardSettingType
{
    [Description("State")]
    [DashboardView(nameof(EDashboardViewType.Product))]
    [DashboardColumnGrid("col-md-6 col-lg-4 col-xl-3")]
    ProductState = 1,

    [Description("Configuration State")]
    [DashboardView(nameof(EDashboardViewType.Product))]
    [DashboardColumnGrid("col-md-6 col-lg-4 col-xl-3")]
    ProductConfigurationState = 2,

    [Description("License Level")]
    [DashboardView(nameof(EDashboardViewType.Product))]
    [DashboardColumnGrid("col-md-6 col-lg-4 col-xl-3")]
    ProductLicenseLevel = 3,

    [Description("Firmware Version")]
    [DashboardView(nameof(EDashboardViewType.Product))]
    [DashboardColumnGrid("col-md-6 col-lg-4 col-xl-3")]
    FirmwareVersion = 4,

    [Description("WiFi Roles")]
    [DashboardView(nameof(EDashboardViewType.Product))]
    [DashboardColumnGrid("col-md-6 col-lg-4 col-xl-3")]
    WiFiRoles = 100,

    [Description("Clients SNR State")]
    [DashboardView(nameof(EDashboardViewType.WiFi))]
    [DashboardColumnGrid("col-md-6 col-lg-4 col-xl-3")]
    AssociatedClientState = 101,

    [Description("Clients Per SSID")]
    [DashboardView(nameof(EDashboardViewType.WiFi))]
    [DashboardColumnGrid("col-md-6 col-lg-4 col-xl-3")]
    AssociatedClientPerSsid = 102,

    [Description("Clients Per Channel")]
    [DashboardView(nameof(EDashboardViewType.WiFi))]
    [DashboardColumnGrid("col-md-6 col-lg-4 col-xl-3")]
    AssociatedClientPerChannel = 103,

    [Description("Clients Per Frequency Band")]
    [DashboardView(nameof(EDashboardViewType.WiFi))]
    [DashboardColumnGrid("col-md-6 col-lg-4 col-xl-3")]
    AssociatedClientPerFrequencyBand = 104,

    [Description("Clients Per BSSID")]
    [DashboardView(nameof(EDashboardViewType.WiFi))]
    [DashboardColumnGrid("col-md-6 col-lg-4 col-xl-3")]
    AssociatedClientPerBSsid = 105,

    /// <summary>
    /// This member's grid string is col-12, which spans all 12 columns, so the license widget fills
    /// a full row at every width.
    /// </summary>
    [Description("License State")]
    [DashboardView(nameof(EDashboardViewType.License))]
    [DashboardColumnGrid("col-12")]
    LicenseState = 200,
    /// <summary>
    /// DeviceState and Role carry only a label, with no view or grid attribute, unlike every other
    /// member.
    /// </summary>
    [Description("Device State")]
    DeviceState = 201,
    [Description("Role")]
    Role = 202,

    [Description("State Boxplot")]
    [DashboardView(nameof(EDashboardViewType.Product))]
    [DashboardColumnGrid("col-md-6 col-lg-4 col-xl-3")]
    StateBoxplot = 5,

    [Description("Update State")]
    [DashboardView(nameof(EDashboardViewType.Product))]
    [DashboardColumnGrid("col-md-6 col-lg-4 col-xl-3")]
    ProductUpdateStateChart = 6,

    [Description("Trace Level")]
    [DashboardView(nameof(EDashboardViewType.Product))]
    [DashboardColumnGrid("col-md-6 col-lg-4 col-xl-3")]
    TraceLevelChart = 7,

    [Description("Hardware Type")]
    [DashboardView(nameof(EDashboardViewType.Product))]
    [DashboardColumnGrid("col-md-6 col-lg-4 col-xl-3")]
    ProductHardwareTypeChart = 8,

    [Description("Application Version")]
    [DashboardView(nameof(EDashboardViewType.Product))]
    [DashboardColumnGrid("col-md-6 col-lg-4 col-xl-3")]
    ApplicationVersionChart = 9,

    [Description("Operating System")]
    [DashboardView(nameof(EDashboardViewType.Product))]
    [DashboardColumnGrid("col-md-6 col-lg-4 col-xl-3")]
    OperatingSystemDistributionChart = 10,

    [Description("Map")]
    [DashboardView(nameof(EDashboardViewType.Product))]
    [DashboardColumnGrid("col-md-6 col-lg-4 col-xl-3")]
    Map = 11,
}
