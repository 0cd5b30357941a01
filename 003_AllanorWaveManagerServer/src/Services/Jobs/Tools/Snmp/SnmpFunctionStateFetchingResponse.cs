/*
 * Result of GetFunctionState: echoes the product and function ids, with a nullable state and a
 * flag telling whether the product replied.
 */
using Microsoft.Extensions.Logging;
using SnmpSharpNet;

namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp;

public class SnmpFunctionStateFetchingResponse
{
    public string? ProductId { get; set; }
    public int FunctionId { get; set; }
    public SnmpFunctionState? SnmpFunctionState { get; set; }
    public bool IsResponseReceived { get; set; }
}
