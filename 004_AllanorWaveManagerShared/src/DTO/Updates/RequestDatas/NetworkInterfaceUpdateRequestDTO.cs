using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;

/// <summary>
/// Request data DTO for network interface update on product system.
/// </summary>
public class NetworkInterfaceUpdateRequestDTO : IUpdateRequestData
{
    /// <summary>
    /// The human-readable label of the network interface.
    /// </summary>
    public string? Label { get; set; }
    /// <summary>
    /// State of the network interface: Enabled or Disabled.
    /// </summary>
    public EState? State { get; set; }
    /// <summary>
    /// IPv4 mode of network interface: DHCP or Static.
    /// </summary>
    public EIPv4Mode? IPv4Mode { get; set; }
    /// <summary>
    /// List of IPv4 addresses with mask of network interface.
    /// </summary>
    public List<IPv4AddressDTO>? IPv4Addresses { get; set; }
    /// <summary>
    /// IPv4 gateway address of network interface.
    /// </summary>
    public string? IPv4Gateway { get; set; }
    /// <summary>
    /// List of IPv4 DNS addresses of network interface.
    /// </summary>
    public List<string>? IPv4DnsAddresses { get; set; }
    /// <summary>
    /// IPv6 mode of network interface: DHCP or Static.
    /// </summary>
    public EIPv6Mode? IPv6Mode { get; set; }
    /// <summary>
    /// List of IPv6 addresses with mask of network interface.
    /// </summary>
    public List<IPv6AddressDTO>? IPv6Addresses { get; set; }
    /// <summary>
    /// IPv6 gateway address of network interface.
    /// </summary>
    public string? IPv6Gateway { get; set; }
    /// <summary>
    /// List of associated wireless interface names.
    /// </summary>
    public List<string>? AssociatedInterfaceNames { get; set; }
}
