/*
 * Gives the clock synchronization state: NotSynchronized at 0 as the default, then Synchronized
 * and Corrected.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

public enum EHorlogeState
{
    [Description("Not Synchronized")]
    NotSynchronized = 0,
    [Description("Synchronized")]
    Synchronized = 1,
    [Description("Corrected")]
    Corrected = 2,
}
