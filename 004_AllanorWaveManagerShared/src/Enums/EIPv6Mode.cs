/*
 * Picks how an interface gets its IPv6 address: none (0, the default), static, SLAAC or DHCPv6.
 */
using System.ComponentModel;

namespace Allanor.WaveManager.Shared.Enums;

public enum EIPv6Mode
{
    [Description("None")]
    None = 0,

    [Description("Static")]
    Static = 1,

    [Description("SLAAC")]
    SLAAC = 2,

    [Description("DHCPv6")]
    DHCPv6 = 3,
}
