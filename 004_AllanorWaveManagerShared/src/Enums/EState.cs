/*
 * A plain on/off switch; Disabled is 0, so an unset value reads as disabled.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

public enum EState
{
    [Description("Disabled")]
    Disabled = 0,

    [Description("Enabled")]
    Enabled = 1,
}
