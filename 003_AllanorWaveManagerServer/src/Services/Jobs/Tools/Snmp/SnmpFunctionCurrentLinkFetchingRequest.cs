/*
 * Extends SnmpRequest's product addressing with the function and link fields that
 * SnmpRequestHandler's current association and mesh link queries take.
 */
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.Extensions.Logging;
using SnmpSharpNet;

namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp;

public class SnmpFunctionCurrentLinkFetchingRequest : SnmpRequest
{
    public int FunctionId { get; set; }
    public string? Ssid { get; set; }
    public string? BSsid { get; set; }
    public int ProductAssociationsNumber { get; set; }
}
