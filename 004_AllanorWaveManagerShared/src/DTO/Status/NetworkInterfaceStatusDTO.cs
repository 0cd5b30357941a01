/*
 * Reports one network interface's IPv4 and IPv6 addresses, gateways, DNS servers and MAC address;
 * every field except the id is nullable, so missing data stays null rather than empty.
 */
using Allanor.WaveManager.Shared.DTO.NetworkItems;

namespace Allanor.WaveManager.Shared.DTO.Status;

public class NetworkInterfaceStatusDTO
{
    public int NetworkInterfaceId { get; set; }
    public List<IPv4AddressDTO>? IPv4Addresses { get; set; }
    public string? IPv4Gateway { get; set; }
    public List<string>? IPv4DnsAddresses { get; set; }
    public List<IPv6AddressDTO>? IPv6Addresses { get; set; }
    public string? IPv6Gateway { get; set; }
    public string? MacAddress { get; set; }
}
