/*
 * Result of GetGpsElements: the product id, a reply flag and the GPS element states, whose list
 * starts empty rather than null.
 */
using Microsoft.Extensions.Logging;
using SnmpSharpNet;

namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp;

public class SnmpGpsElementFetchingResponse
{
    public string? ProductId { get; set; }
    public bool IsResponseReceived { get; set; }
    public List<SnmpGpsElementState> SnmpGpsElementStates { get; set; } = new List<SnmpGpsElementState>();

}
