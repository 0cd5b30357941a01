using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

/// <summary>
/// The values are 0, 1, 2 and 4, leaving 3 unused. There is no [Flags] attribute.
/// </summary>
public enum EProductConfigurationState
{
    [Description("None")]
    None = 0,

    [Description("Valid configuration")]
    Valid = 1,

    [Description("New configuration")]
    HasNewConfiguration = 2,

    [Description("Warning configuration")]
    HasWarningState = 4,
}
