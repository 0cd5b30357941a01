/*
 * Gathers what a device IP change needs, keyed by MAC address: new address, mask, gateway, DHCP
 * flag, credentials, a hash, a timeout, an emergency-upgrade flag and a listening port.
 */
using System.Net;

namespace Allanor.WaveManager.Communication.Data.InterServiceRequests;

public class UdapIPAddressUpdateRequest
{
    public string? MACAddress { get; set; }
    public string? InterfaceIPAddress { get; set; }
    public string? InterfaceName { get; set; }
    /// <summary>
    /// Address values here are System.Net.IPAddress objects, while InterfaceIPAddress stays a plain
    /// string.
    /// </summary>
    public IPAddress? NewIPAddress { get; set; }
    public IPAddress? IPMask { get; set; }
    public IPAddress? IPGateway { get; set; }

    public bool IsDhcpEnabled { get; set; }

    public string? UserName { get; set; }
    /// <summary>
    /// Starts non-null, unlike UserName, so readers never get a null Password unless one is
    /// assigned.
    /// </summary>
    public string Password { get; set; } = "";

    public byte[]? HashCode { get; set; }

    public int Timeout_S { get; set; }

    public bool IsProductInEmergencyUpgrade { get; set; }

    public int ListeningPort { get; set; }
}
