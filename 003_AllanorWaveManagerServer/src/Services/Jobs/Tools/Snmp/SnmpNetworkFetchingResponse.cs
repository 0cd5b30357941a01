/*
 * Result of GetNetworks: the product id, a reply flag and the network states, whose list starts
 * empty rather than null.
 */
using Microsoft.Extensions.Logging;
using SnmpSharpNet;

namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp;

public class SnmpNetworkFetchingResponse
{
    public string? ProductId { get; set; }
    public bool IsResponseReceived { get; set; }
    public List<SnmpNetworkState> SnmpNetworkStates { get; set; } = new List<SnmpNetworkState>();

}
