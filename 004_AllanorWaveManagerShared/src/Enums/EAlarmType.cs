/*
 * Alarm kinds with explicit numeric values and a display text in each Description attribute.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

public enum EAlarmType
{
    /// <summary>
    /// Being 0, NotReachable is the default value of an unset EAlarmType field, not None.
    /// </summary>
    [Description("Product not reachable")]
    NotReachable = 0,
    [Description("Product configuration change")]
    ConfigurationChange = 1,
    [Description("High signal threshold")]
    HighSignalThreshold = 2,
    [Description("Low signal threshold")]
    LowSignalThreshold = 3,
    [Description("Low license duration")]
    LowLicenseDuration = 4,
    [Description("Product license expiration")]
    ProductLicenseExpiration = 5,
    [Description("Available product storage threshold")]
    AvailableStorageThreshold = 6,
    [Description("Product reboot")]
    Reboot = 7,
    [Description("Certificate Expires")]
    CertificateExpires = 8,
    [Description("Component Expires")]
    ComponentExpires = 9,
    [Description("Critical Signal Thres Hold")]
    CriticalSignalThresHold = 10,
    [Description("Disk Usage")]
    DiskUsage = 11,
    [Description("E100 Percent Datalog Playback Status")]
    E100PercentDatalogPlaybackStatus = 12,
    /// <summary>
    /// Value 13 is skipped; values are explicit, so the later members keep their numbers.
    /// </summary>
    [Description("Health Storage Drop")]
    HealthStorageDrop = 14,
    [Description("High Channel Wave Level")]
    HighChannelWaveLevel = 15,
    [Description("High License Duration")]
    HighLicenseDuration = 16,
    [Description("High Threshold")]
    HighThreshold = 17,
    [Description("Inactivity Period")]
    InactivityPeriod = 18,
    [Description("License Expired")]
    LicenseExpired = 19,
    [Description("License Is About To Expire")]
    LicenseIsAboutToExpire = 20,
    [Description("Low Available Storage")]
    LowAvailableStorage = 21,
    [Description("Low Channel Wave Level")]
    LowChannelWaveLevel = 22,
    [Description("Low Threshold")]
    LowThreshold = 23,
    [Description("Major Signal Thres Hold")]
    MajorSignalThresHold = 24,
    [Description("Monitor Misses Information")]
    MonitorMissesInformation = 25,
    [Description("Monitor Offline")]
    MonitorOffline = 26,
    /// <summary>
    /// None is 28, not 0, so a field that was never assigned reads as NotReachable rather than
    /// None.
    /// </summary>
    [Description("None")]
    None = 28,
    [Description("PMeasure Above")]
    PMeasureAbove = 29,
    [Description("PMeasure Below")]
    PMeasureBelow = 30,
    /// <summary>
    /// Values 31 to 33 are unused.
    /// </summary>
    [Description("Product License Is About To Expire")]
    ProductLicenseIsAboutToExpire = 34,
    /// <summary>
    /// Value 35 is unused, so a stored or serialized number must be checked against the defined
    /// values, for example with Enum.IsDefined, before it is cast.
    /// </summary>
    [Description("Sensor Product Offline")]
    SensorProductOffline = 36,
    [Description("Signal Disconnected")]
    SignalDisconnected = 37,
    [Description("Subscription Expiration")]
    SubscriptionExpiration = 38,
    [Description("Subscription Product Expiration")]
    SubscriptionProductExpiration = 39,
}
