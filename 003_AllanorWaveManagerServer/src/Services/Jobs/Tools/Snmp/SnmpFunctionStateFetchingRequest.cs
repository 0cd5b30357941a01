/*
 * Request to read one function's state, naming it by FunctionId, by its FunctionIndex on the
 * product and by its role, besides the inherited product addressing.
 */
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.Extensions.Logging;
using SnmpSharpNet;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp;

public class SnmpFunctionStateFetchingRequest : SnmpRequest
{
    public int FunctionId { get; set; }
    public int FunctionIndex  { get; set; }
    public ETypeRole FunctionRole { get; set; }
}
