/*
 * Numbers the kinds of status reports from 0 to 11, each with a display Description.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.MqttData.Enums
{
    public enum EStatusType
    {
        /// <summary>
        /// UnknownStatus is 0, so an unset or default EStatusType reads as unknown.
        /// </summary>
        [Description("Unknown Status")]             UnknownStatus = 0,
        [Description("Bandwidth Status")]           BandwidthStatus = 1,
        [Description("Wireless Status")]            WirelessStatus = 2,
        [Description("Roaming Status")]             RoamingStatus = 3,
        [Description("Association Status")]         AssociationStatus = 4,
        [Description("Mesh Link Status")]           MeshLinkStatus = 5,
        [Description("GNSS Status")]                GNSSStatus = 6,
        [Description("Cellular Status")]            CellularStatus = 7,
        [Description("System Status")]              SystemStatus = 8,
        [Description("Network Status")]             NetworkStatus = 9,
        [Description("Network Discovery Status")]   NetworkDiscoveryStatus = 10,
        [Description("Syslog Status")]              SyslogStatus = 11,

    }
}
