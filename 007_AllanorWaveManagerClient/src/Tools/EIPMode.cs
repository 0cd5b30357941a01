/*
 * IP addressing modes. None is zero and is the only member tagged with CsvIgnoreAttribute from the
 * shared extensions.
 */
using System.ComponentModel;
using Allanor.WaveManager.Shared.Extensions;

namespace Allanor.WaveManager.Client.Tools
{
    public enum EIPMode
    {
        [Description("None")]
        [CsvIgnoreAttribute]
        None = 0,
        [Description("Static")]
        Static = 1,
        [Description("DHCP")]
        DHCP = 2,
        [Description("VRRP")]
        VRRP = 3,
        [Description("SLAAC")]
        SLAAC = 4,
        [Description("DHCPv6")]
        DHCPv6 = 5,
    }

}
