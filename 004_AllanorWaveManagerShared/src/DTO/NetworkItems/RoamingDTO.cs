/*
 * Pairs a roaming report for one product interface with its list of per-access-point entries, each
 * giving type, BSSID and optional RSSI, noise and channel. Each entry can point back to its report
 * through RoamingId. The report's reception time is a nullable double, not a DateTime.
 */
using Allanor.WaveManager.Shared.Enums;
using System.Collections.Generic;

namespace Allanor.WaveManager.Shared.DTO.NetworkItems;

public class RoamingDTO
{
    public int Id { get; set; }
    public string ProductId { get; set; }
    public string Interface { get; set; }
    public double? ReceptionDateTime_Utc { get; set; }
    public List<RoamingDataDTO> RoamingDataDTOs { get; set; }
}

public class RoamingDataDTO
{
    public int Id { get; set; }
    public int? RoamingId { get; set; }
    public ERoamingType TypeAP { get; set; }
    public string BSsid { get; set; }
    public int? Rssi { get; set; }
    public int? Noise { get; set; }
    public int? Channel { get; set; }
}
