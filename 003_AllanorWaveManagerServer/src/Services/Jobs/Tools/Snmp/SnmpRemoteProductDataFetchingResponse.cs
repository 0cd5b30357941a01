/*
 * Product data extended with remote fields: product code, MAC address, gateway, mask, DHCP state
 * and interface address and name, as returned by GetRemoteProductData.
 */
using SnmpSharpNet;
using Microsoft.Extensions.Logging;

namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp;

public class SnmpRemoteProductDataFetchingResponse : SnmpProductDataFetchingResponse
{ 
    public int ProductCode { get; set; }
    public string? MACAddress { get; set; }
    public string? ProductIPGateway { get; set; }
    public string? ProductIPMask { get; set; }
    public bool ProductIsDhcpEnabled { get; set; }
    public string? ProductInterfaceIPAddress { get; set; }
    public string? ProductInterfaceName { get; set; }
}
