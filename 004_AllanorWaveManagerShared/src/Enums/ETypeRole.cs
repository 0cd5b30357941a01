using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums {
    /// <summary>
    /// Values 4 and 5 are skipped; Repeater is 7 and AccessPointIsolated 8.
    /// </summary>
    public enum ETypeRole {
        [Description("Client")]
        InfraClient = 0x01,

        [Description("Access Point")]
        AccessPoint,

        [Description("AdHoc")]
        AdHoc,

        [Description("Mesh")]
        Mesh = 0x06,

        [Description("Repeater")]
        Repeater,

        [Description("Isolating Access Point")]
        AccessPointIsolated
    }
}
