/*
 * Labels mesh states: None is 0 with an empty label, and the others step by ten from Active 10 to
 * Fixed 40.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums {
    public enum EMeshStatus {
        [Description("")]
        None = 0x00,

        [Description("Active")]
        Active = 10,

        [Description("Resolving")]
        Resolving = 20,

        [Description("Resolved")]
        Resolved = 30,

        [Description("Fixed")]
        Fixed = 40,
    }
}
