/*
 * Holds fetched element states for one product id. The flag starts false and the list starts empty
 * rather than null.
 */
using System.Collections.Generic;

namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp;

//************************************************************************************
public class SnmpElementFetchingResponse
{
    public string ProductId { get; set; }
    public bool IsResponseReceived { get; set; } = false;

    public List<SnmpElementState> SnmpElementStates { get; set; } = new();
}
