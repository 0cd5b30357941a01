/*
 * Kinds of stored big data, each with a display Description.
 */
using Allanor.WaveManager.Shared.Extensions;
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums
{
    public enum EBigDataType
    {
        [Description("None")]
        None = 0,
        /// <summary>
        /// Each kind between 1 and 102 also carries a hex display color through TypedBigDataColor;
        /// None and ALL carry none, so color lookups must handle their absence.
        /// </summary>
        [Description("Wireless interface records")]
        [TypedBigDataColor("#00CED1")]
        WirelessInterfaceRecords = 1,
        [Description("Roaming records")]
        [TypedBigDataColor("#4169E1")]
        RoamingRecords = 2,
        [Description("GNSS records")]
        [TypedBigDataColor("#32CD32")]
        GnssRecords = 3,
        [Description("Cellular element records")]
        [TypedBigDataColor("#FF1493")]
        CellularElementRecords = 4,
        [Description("Bandwidth records")]
        [TypedBigDataColor("#FFD700")]
        BandwidthRecords = 5,
        [Description("Syslogs")]
        [TypedBigDataColor("#DC143C")]
        Syslogs = 6,

        /// <summary>
        /// The log kinds start at 101, apart from the record kinds numbered 1 to 6, so the values
        /// are not contiguous.
        /// </summary>
        [Description("WaveManager logs")]
        [TypedBigDataColor("#FF8C00")]
        Wmlogs = 101,
        [Description("License logs")]
        [TypedBigDataColor("#3342ff")]
        LicenseLogs = 102,
        /// <summary>
        /// ALL is the single value 103, not a bitwise combination of the other members.
        /// </summary>
        [Description("ALL")]
        ALL = 103,
    }
}
