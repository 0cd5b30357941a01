/*
 * Chooses automatic SIM switching (0, the default) or manual switching.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

public enum ESimSwitchMode
{
    [Description("Automatic")]
    Automatic = 0,

    [Description("Manual")]
    Manual = 1,
}
