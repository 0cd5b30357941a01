/*
 * Aggregate result of a full configuration read, holding one sub-response each for elements,
 * cellular elements, GPS elements, functions and networks, plus a product id and a reply flag.
 */
using DocumentFormat.OpenXml.Office2016.Presentation.Command;
using Microsoft.Extensions.Logging;
using SnmpSharpNet;

namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp;

public class SnmpProductConfigurationFetchingResponse
{
    public string? ProductId { get; set; }
    public bool IsResponseReceived { get; set; }
    /// <summary>
    /// Each sub-response is created with this object, so it is non-null unless a caller replaces
    /// it.
    /// </summary>
    public SnmpElementFetchingResponse SnmpElementFetchingResponse { get; set; } = new SnmpElementFetchingResponse();    
    public SnmpCellularElementFetchingResponse SnmpCellularElementFetchingResponse { get; set; } = new SnmpCellularElementFetchingResponse();    
    public SnmpGpsElementFetchingResponse SnmpGpsElementFetchingResponse { get; set; } = new SnmpGpsElementFetchingResponse();    
    public SnmpFunctionFetchingResponse SnmpFunctionFetchingResponse { get; set; } = new SnmpFunctionFetchingResponse();    
    public SnmpNetworkFetchingResponse SnmpNetworkFetchingResponse { get; set; } = new SnmpNetworkFetchingResponse();    




}
