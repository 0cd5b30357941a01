/*
 * Labels an enabled or disabled state, numbered 1 and 2 so zero means neither.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums {
    public enum ENetworkStatus {
        [Description("Enabled")]
        Enable = 0x01,

        [Description("Disabled")]
        Disable
    }
}
