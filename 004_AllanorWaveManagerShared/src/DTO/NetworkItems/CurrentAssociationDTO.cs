/*
 * Describes one current association: index, SSID and BSSID, name, MAC address, and signal in dBm
 * and in percent.
 */
using System;

namespace Allanor.WaveManager.Shared.DTO.NetworkItems;

public class CurrentAssociationDTO
{
    public int Index { get; set; }
    public string Ssid { get; set; }
    public string BSsid { get; set; }
    public string Name { get; set; }
    public string MACAddress { get; set; }
    public int Signal_dBm { get; set; }
    public int SignalPrct { get; set; }
}
