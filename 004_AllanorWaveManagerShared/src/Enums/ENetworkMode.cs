/*
 * Lists network address modes with display labels.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums {
    public enum ENetworkMode {
        [Description("Static")]
        Static = 0x01,
        [Description("DHCP")]
        Dhcp,
        /// <summary>
        /// None is 3, counting on from Static 1 and Dhcp 2.
        /// </summary>
        [Description("")]
        None,

        [Description("VRRP")]
        VRRP
    }
}
