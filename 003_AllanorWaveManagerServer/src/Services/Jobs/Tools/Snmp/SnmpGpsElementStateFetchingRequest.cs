/*
 * Request to read one GPS element's state, naming it by GpsElementId on top of the product
 * addressing inherited from SnmpRequest.
 */
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.Extensions.Logging;
using SnmpSharpNet;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp;

public class SnmpGpsElementStateFetchingRequest : SnmpRequest
{
    public int GpsElementId { get; set; }
}
