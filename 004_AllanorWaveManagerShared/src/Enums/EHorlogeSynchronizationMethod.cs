/*
 * Picks the clock source: None is 0 but is labelled Disabled, followed by NTP and Cellular.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

public enum EHorlogeSynchronizationMethod
{
    [Description("Disabled")]
    None = 0,

    [Description("NTP")]
    NTP = 1,

    [Description("Cellular")]
    Cellular = 2,
}
