/*
 * Result of a function listing: the product id, a reply flag and the function states, whose list
 * starts empty rather than null.
 */
using Microsoft.Extensions.Logging;
using SnmpSharpNet;

namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp;

public class SnmpFunctionFetchingResponse
{
    public string? ProductId { get; set; }
    public bool IsResponseReceived { get; set; }
    public List<SnmpFunctionState> SnmpFunctionStates { get; set; } = new List<SnmpFunctionState>();

}
