/*
 * One mesh link as read from a product; GetFunctionCurrentMeshLinks returns these in a list.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp;

public class SnmpMeshLinkData
{
    public int Index { get; set; }
    public string ProductId { get; set; }
    public string MACAddress { get; set; }
    public string NextHop { get; set; }
    public string PhysicalName { get; set; }
    public int Metric { get; set; }
    public int DiscoveryTimeOut { get; set; }
    public int DiscoveryRetries { get; set; }
    public EMeshStatus Status { get; set; }
    public bool IsDnsValid { get; set; }
    public string MeshId { get; set; }
    public int WlanIndex { get; set; }

    /// <summary>
    /// Sets every string except ProductId to empty rather than null, the numbers to zero and Status
    /// to its zero enum value; ProductId stays null until assigned.
    /// </summary>
    public SnmpMeshLinkData()
    {
        Index = 0;
        MACAddress = "";
        NextHop = "";
        PhysicalName = "";
        Metric = 0;
        DiscoveryTimeOut = 0;
        DiscoveryRetries = 0;
        Status = 0;
        IsDnsValid = false;
        MeshId = "";
        WlanIndex = 0;

    }
}
