/*
 * Lists device radio roles with display labels; values are not contiguous, so members cannot be
 * treated as a dense range.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums {
    public enum ETypeRole {
        [Description("Client")]
        InfraClient = 0x01,

        [Description("Access Point")]
        AccessPoint,

        [Description("AdHoc")]
        AdHoc,

        /// <summary>
        /// Mesh jumps to 6, leaving 4 and 5 unused; Repeater and AccessPointIsolated follow
        /// implicitly as 7 and 8.
        /// </summary>
        [Description("Mesh")]
        Mesh = 0x06,

        [Description("Repeater")]
        Repeater,

        [Description("Isolating Access Point")]
        AccessPointIsolated,
        [Description("As Client")]
        AsClient = 10,
        [Description("Is Isolating AP")]
        IsIsolatingAP = 11,
        /// <summary>
        /// After 11 the numbering jumps to 15.
        /// </summary>
        [Description("Range Extender")]
        RangeExtender = 15,
        [Description("Relay")]
        Relay = 16,
        [Description("Sensor")]
        Sensor = 17,
        [Description("Sensor Bridge")]
        SensorBridge = 18,
        [Description("Station")]
        Station = 19,
        [Description("Station Shared")]
        StationShared = 20,
    }
}
