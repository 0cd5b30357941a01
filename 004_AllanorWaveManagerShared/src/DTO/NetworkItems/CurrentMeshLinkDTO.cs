/*
 * Describes one mesh link of a product: addresses, next hop, physical name, metric, discovery
 * time-out and retries, status, DNS validity, mesh id and WLAN index.
 */
using Allanor.WaveManager.Shared.Enums;
using System;

namespace Allanor.WaveManager.Shared.DTO.NetworkItems;

public class CurrentMeshLinkDTO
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
    /// Sets every string to empty rather than null, every number to zero, Status to None and
    /// IsDnsValid to false, so a new instance has no null members.
    /// </summary>
    public CurrentMeshLinkDTO()
    {
        Index = 0;
        ProductId = "";
        MACAddress = "";
        NextHop = "";
        PhysicalName = "";
        Metric = 0;
        DiscoveryTimeOut = 0;
        DiscoveryRetries = 0;
        Status = EMeshStatus.None;
        IsDnsValid = false;
        MeshId = "";
        WlanIndex = 0;
    }
}
