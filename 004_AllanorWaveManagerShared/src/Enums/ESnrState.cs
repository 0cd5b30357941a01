/*
 * Rates a signal-to-noise ratio, rising from NotConnected at 0 through Poor and Good to Excellent
 * at 3.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

public enum ESnrState
{
    [Description("Not connected")]
    NotConnected = 0,

    [Description("Poor signal ratio")]
    PoorSnr = 1,

    [Description("Good signal ratio")]
    GoodSnr = 2,

    [Description("Excellent signal ratio")]
    ExcellentSnr = 3,
}
