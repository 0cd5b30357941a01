/*
 * Common base of the request types here, carrying product id, MAC and IP addresses, range,
 * firmware extension and interface IP address, all nullable.
 */
using Microsoft.Extensions.Logging;
using SnmpSharpNet;

namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp;

public class SnmpRequest
{
    public string? ProductId { get; set; }
    public string? ProductMACAddress { get; set; }
    public string? ProductIPAddress { get; set; }
    public string? ProductRange { get; set; }
    public string? ProductFirmwareExtension { get; set; }
    public string? ProductInterfaceIPAddress { get; set; }

}
