/*
 * Holds what one IP-address fetch reports for a device: its MAC, IPv4 address, gateway, mask and
 * DHCP state, its IPv6 fields and mode, and whether a reply arrived.
 */
namespace Allanor.WaveManager.Communication.Services.OperationalService.DiscoveryServices.Local
{
    public class UdapIPAddressFetchingResponse
    {
        public string? MACAddress { get; set; }
        public string? IPAddress { get; set; }
        public string? IPGateway { get; set; }
        public string? IPMask { get; set; }
        public bool IsDhcpEnabled { get; set; }
        public string? IPAddressV6 { get; set; }
        public string? Prefixe { get; set; }
        public int Mode { get; set; }
        public bool IsResponseReceived { get; set; }
    }
}
