/*
 * Holds the outcome of a cellular element fetch for one product id.
 */
using System.Collections.Generic;

namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp;

//************************************************************************************
public class SnmpCellularElementFetchingResponse
{
    public string ProductId { get; set; }
    public bool IsResponseReceived { get; set; } = false;
    /// <summary>
    /// Starts as an empty list, not null.
    /// </summary>
    public List<SnmpCellularElementState> SnmpCellularElementStates { get; set; } = new();
}
