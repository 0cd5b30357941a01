/*
 * Picks how an interface gets its IPv4 address: none (0, the default), static, DHCP or VRRP.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

public enum EIPv4Mode
{
    [Description("None")]
    None = 0,

    [Description("Static")]
    Static = 1,

    [Description("DHCP")]
    DHCP = 2,

    [Description("VRRP")]
    VRRP = 3,
}
