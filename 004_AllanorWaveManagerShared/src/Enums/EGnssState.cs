/*
 * Tells whether a GNSS position is valid, not valid (0, the default) or the last known one.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

public enum EGnssState
{
    [Description("Not Valid")]
    NotValid = 0,

    [Description("Valid")]
    Valid = 1,
    [Description("Last Known")]
    LastKnown = 2,
}
