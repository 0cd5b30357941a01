/*
 * Lists log categories 1 to 7; each value is the hundreds digit of the ELogItem block on the same
 * theme, for example License 5 and LicenseEnabled 501.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

public enum ELogType
{
    [Description("Configuration")]
    Configuration = 1,

    [Description("Connectivity")]
    Connectivity = 2,

    [Description("Update")]
    Update = 3,

    [Description("Alarm")]
    Alarm = 4,

    [Description("License")]
    License = 5,

    [Description("High volume data collection")]
    HighVolumeDataCollection = 6,

    [Description("Storage")]
    Storage = 7,
}
