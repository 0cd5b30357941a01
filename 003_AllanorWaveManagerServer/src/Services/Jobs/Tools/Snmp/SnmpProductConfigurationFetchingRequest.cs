/*
 * Request for a product's full configuration, with flags telling whether the product has cellular
 * and GPS elements, besides the inherited addressing.
 */
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.Extensions.Logging;
using SnmpSharpNet;

namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp;

public class SnmpProductConfigurationFetchingRequest : SnmpRequest
{
    public bool ProductHasCellularElements { get; set; }
    public bool ProductHasGpsElements { get; set; }
}
