/*
 * Translates between one combined IP mode and separate IPv4 and IPv6 modes, in both directions.
 * The two single-family getters keep only the modes that belong to that family and map everything
 * else to None. GetIPMode merges the pair back, reading the IPv6 mode only when IPv4 is None.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Client.Tools
{
    public static class IPModeFactory
    {
        public static Allanor.WaveManager.Shared.Enums.EIPv4Mode GetIPv4Mode(EIPMode ipMode)
        {
            // Modes that exist only for IPv6, such as SLAAC or DHCPv6, fall to the default arm and
            // yield EIPv4Mode.None.
            return ipMode switch
            {
                EIPMode.Static => Allanor.WaveManager.Shared.Enums.EIPv4Mode.Static,
                EIPMode.DHCP => Allanor.WaveManager.Shared.Enums.EIPv4Mode.DHCP,
                EIPMode.VRRP => Allanor.WaveManager.Shared.Enums.EIPv4Mode.VRRP,
                _ => Allanor.WaveManager.Shared.Enums.EIPv4Mode.None,
            };
        }

        public static Allanor.WaveManager.Shared.Enums.EIPv6Mode GetIPv6Mode(EIPMode ipMode)
        {
            // DHCP and VRRP have no IPv6 arm here, so they yield EIPv6Mode.None.
            return ipMode switch
            {
                EIPMode.Static => Allanor.WaveManager.Shared.Enums.EIPv6Mode.Static,
                EIPMode.SLAAC => Allanor.WaveManager.Shared.Enums.EIPv6Mode.SLAAC,
                EIPMode.DHCPv6 => Allanor.WaveManager.Shared.Enums.EIPv6Mode.DHCPv6,
                _ => Allanor.WaveManager.Shared.Enums.EIPv6Mode.None,
            };
        }

        public static EIPMode GetIPMode(Allanor.WaveManager.Shared.Enums.EIPv4Mode ipv4Mode, Allanor.WaveManager.Shared.Enums.EIPv6Mode ipv6Mode)
        {
            // IPv4 wins when both are set. For example, (DHCP, SLAAC) returns DHCP, while (None,
            // SLAAC) returns SLAAC.
            return ipv4Mode switch
            {
                Allanor.WaveManager.Shared.Enums.EIPv4Mode.Static => EIPMode.Static,
                Allanor.WaveManager.Shared.Enums.EIPv4Mode.DHCP => EIPMode.DHCP,
                Allanor.WaveManager.Shared.Enums.EIPv4Mode.VRRP => EIPMode.VRRP,
                Allanor.WaveManager.Shared.Enums.EIPv4Mode.None => ipv6Mode switch
                {
                    Allanor.WaveManager.Shared.Enums.EIPv6Mode.Static => EIPMode.Static,
                    Allanor.WaveManager.Shared.Enums.EIPv6Mode.SLAAC => EIPMode.SLAAC,
                    Allanor.WaveManager.Shared.Enums.EIPv6Mode.DHCPv6 => EIPMode.DHCPv6,
                    _ => EIPMode.None,
                },
                _ => EIPMode.None,
            };
        }
    }
}
