/*
 * Three string checks for IP addresses. IsIPAddressValid accepts any form that IPAddress.TryParse
 * accepts, including IPv6. The IPv4 and IPv6 variants also require the matching address family,
 * and each returns false on null, empty or blank input.
 */
using System.Net;
using System.Net.Sockets;

namespace Allanor.WaveManager.Shared.Tools;

public static class IPAddressValidityChecker
{
    public static bool IsIPAddressValid(string ipv4Address)
    {
        return !string.IsNullOrEmpty(ipv4Address) && IPAddress.TryParse(ipv4Address, out var parsedAddress);
    }

    public static bool IsIPv4AddressValid(string ipv4Address)
    {
        if (string.IsNullOrWhiteSpace(ipv4Address))
            return false;

        // Requires exactly four dot-separated parts, each parsing as a byte from 0 to 255. This
        // rejects short forms such as "10.1" that IPAddress.TryParse alone would accept.
        var octets = ipv4Address.Split('.');
        if (octets.Length != 4)
            return false;

        foreach (var octet in octets)
        {
            if (!byte.TryParse(octet, out _))
                return false;
        }

        return IPAddress.TryParse(ipv4Address, out var address) &&
               address.AddressFamily == AddressFamily.InterNetwork;
    }

    public static bool IsIPv6AddressValid(string ipv6Address)
    {
        if (string.IsNullOrWhiteSpace(ipv6Address))
            return false;

        return IPAddress.TryParse(ipv6Address, out var parsedAddress) &&
               parsedAddress.AddressFamily == AddressFamily.InterNetworkV6;
    }
}
