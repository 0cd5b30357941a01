/*
 * Holds one entry of a wireless scan: the interface and role, the network names, the security
 * mode, the channel data, the frequency and the signal.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Data.Operational.Actions;

public class WiFiScanItem
{
    public string WirelessInterfaceName { get; set; }
    public EWirelessRole Role { get; set; }
    public string Ssid { get; set; }
    public string BSsid { get; set; }
    public EWirelessSecurityMode SecurityMode { get; set; }
    public int ChannelWidth { get; set; }
    public int Channel { get; set; }
    /// <summary>
    /// Frequency is a double, while ChannelWidth, Channel and Signal_dBm are integers.
    /// </summary>
    public double Frequency_GHz { get; set; }
    public int Signal_dBm { get; set; }
}
