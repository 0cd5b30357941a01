/*
 * Lists license levels with labels. The numbers are explicit and skip 2. None is -1, so
 * Enum.GetValues, which sorts by unsigned value, lists it last, after PREMIUM_LEVEL at 7.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

public enum ELicenseLevel
{
    [Description("Inactive level")]
    Inactive = 0,

    [Description("Basic level")]
    Basic = 1,

    [Description("Advanced level")]
    Advanced = 3,

    [Description("Standard")]
    Standard = 4,

    [Description("Big Data")]
    BigData = 5,
    [Description("Enterprise")]
    Enterprise = 6,
    [Description("None")]
    None = -1,
    [Description("PREMIUM LEVEL")]
    PREMIUM_LEVEL = 7,
}
