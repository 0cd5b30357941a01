/*
 * Chooses whether telemetry setting changes apply automatically (0) or delayed (1).
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums {
    public enum ETelemetrySettingUpdateMode {
        [Description("Automatic")]
        Automatic = 0x00,

        [Description("Delayed")]
        Delayed
    }
}
