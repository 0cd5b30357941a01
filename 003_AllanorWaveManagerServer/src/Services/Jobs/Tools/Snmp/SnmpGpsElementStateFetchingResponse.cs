/*
 * Result of a single GPS element read: echoes the product and element ids, with a nullable state
 * and a reply flag.
 */
using Microsoft.Extensions.Logging;
using SnmpSharpNet;

namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp;

public class SnmpGpsElementStateFetchingResponse
{
    public string? ProductId { get; set; }
    public int GpsEelementId { get; set; }
    public SnmpGpsElementState? SnmpGpsElementState { get; set; }
    public bool IsResponseReceived { get; set; }
}
