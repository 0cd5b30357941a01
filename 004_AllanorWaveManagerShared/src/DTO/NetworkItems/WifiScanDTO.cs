/*
 * Describes one Wi-Fi scan result: SSID and BSSID, channel, frequency, HT width, index, mode,
 * physical label, security text and signal.
 */
using System;

namespace Allanor.WaveManager.Shared.DTO.NetworkItems;

public class WifiScanDTO
{
    public string BSsid { get; set; }
    public int Channel { get; set; }
    public int Frequency { get; set; }
    public int HtWidth { get; set; }
    public int Index { get; set; }
    public string Mode { get; set; }
    public string PhysicalLabel { get; set; }
    public string Security { get; set; }
    public int Signal { get; set; }
    public string Ssid { get; set; }
}
