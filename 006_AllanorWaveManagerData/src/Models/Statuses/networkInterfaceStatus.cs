/*
 * Captures the addressing state of one network interface and compares two samples while ignoring
 * the order and repeats of entries in each address list.
 */
using Allanor.WaveManager.Data.Models.Comparers;
using Allanor.WaveManager.Data.Models.NetworkDatas;

namespace Allanor.WaveManager.Data.Models.Statuses;
public class NetworkInterfaceStatus : BaseStatusModel<NetworkInterfaceStatus>
{
	#region Properties

	public List<IPv4AddressData> IPv4Addresses { get; set; } = new();
	public string IPv4Gateway { get; set; } = string.Empty;
	public List<string> IPv4DnsAddresses { get; set; } = new();
	public List<IPv6AddressData> IPv6Addresses { get; set; } = new();
	public string IPv6Gateway { get; set; } = string.Empty;
	public string MacAddress { get; set; } = string.Empty;

	#endregion

	#region Methods

	public override bool IsStatusEquals(NetworkInterfaceStatus networkInterfaceStatus)
	{
		// Each list is loaded into a HashSet and compared with SetEquals, so [a, b] equals [b, a,
		// a]; IP entries match through their comparers and DNS strings ordinally, case included. A
		// list set to null makes the HashSet constructor throw.
		var ipv4Equals = new HashSet<IPv4AddressData>(IPv4Addresses, new IPv4AddressDataComparer()).SetEquals(new HashSet<IPv4AddressData>(networkInterfaceStatus.IPv4Addresses, new IPv4AddressDataComparer()));
		var dnsV4Equals = new HashSet<string>(IPv4DnsAddresses, StringComparer.Ordinal).SetEquals(new HashSet<string>(networkInterfaceStatus.IPv4DnsAddresses, StringComparer.Ordinal));
		var ipv6Equals = new HashSet<IPv6AddressData>(IPv6Addresses, new IPv6AddressDataComparer()).SetEquals(new HashSet<IPv6AddressData>(networkInterfaceStatus.IPv6Addresses, new IPv6AddressDataComparer()));

		// Gateways and MAC address compare as whole strings; ProductionDateTime_Utc is not part of
		// the check.
		return ipv4Equals && IPv4Gateway == networkInterfaceStatus.IPv4Gateway
			  && dnsV4Equals && ipv6Equals
			  && IPv6Gateway == networkInterfaceStatus.IPv6Gateway
			  && MacAddress == networkInterfaceStatus.MacAddress;
	}
	#endregion
}
