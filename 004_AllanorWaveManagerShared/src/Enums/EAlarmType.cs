using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

public enum EAlarmType
{
    /// <summary>
    /// Explicit values keep stored numbers meaningful if members are reordered, so a new alarm
    /// needs a new number. Descriptions are the display text.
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
    Reboot = 7
}
