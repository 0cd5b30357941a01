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
        AccessPointIsolated,
        [Description("Alone")]
        Alone = 1,
        [Description("As Client")]
        AsClient = 2,
        [Description("Is Isolating AP")]
        IsIsolatingAP = 3,
        [Description("Master")]
        Master = 4,
        [Description("Master Mesh")]
        MasterMesh = 5,
        [Description("Probe Master")]
        ProbeMaster = 6,
        [Description("Range Extender")]
        RangeExtender = 7,
        [Description("Relay")]
        Relay = 8,
        [Description("Sensor")]
        Sensor = 9,
        [Description("Sensor Bridge")]
        SensorBridge = 10,
        [Description("Station")]
        Station = 11,
        [Description("Station Shared")]
        StationShared = 12,
    }
}
