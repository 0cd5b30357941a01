/*
 * Requested changes to one network interface: label, state, IPv4 and IPv6 modes, addresses,
 * gateways, DNS servers and associated interface names. Every member is nullable or a reference
 * type, so each can be left null.
 */
using Allanor.WaveManager.Data.Models.NetworkDatas;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Data.Models.Updates;
public class NetworkInterfaceUpdateData
{
	#region Properties

	public string Label { get; set; }
	public EState? State { get; set; }
	public EIPv4Mode? IPv4Mode { get; set; }
	public List<IPv4AddressData> IPv4Addresses { get; set; }
	public string IPv4Gateway { get; set; }
	public List<string> IPv4DnsAddresses { get; set; }
	public EIPv6Mode? IPv6Mode { get; set; }
	public List<IPv6AddressData> IPv6Addresses { get; set; }
	public string IPv6Gateway { get; set; }
	public List<string> AssociatedInterfaceNames { get; set; }


	#endregion
}
