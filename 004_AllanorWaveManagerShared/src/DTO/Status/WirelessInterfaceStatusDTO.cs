/*
 * Captures a wireless interface's channel layout, connection state and radio metrics at a UTC
 * production time; most metrics are nullable, so a missing reading stays null.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Shared.DTO.Status;

public class WirelessInterfaceStatusDTO
{
    public int WirelessInterfaceId { get; set; }
    public DateTime ProductionDateTime_Utc { get; set; }
    public string? BSsid { get; set; }
    public EChannelWidth ChannelWidth { get; set; }
    public int PrimaryChannel { get; set; }
    public int? PrimaryWideSegment { get; set; }
    public int? SecondaryWideSegment { get; set; }
    public int? SecondaryChannel { get; set; }
    public EConnectionState ConnectionState { get; set; }
    /// <summary>
    /// Computed from ConnectionState on each read and has no setter; only Connected gives true.
    /// </summary>
    public bool IsConnected => ConnectionState == EConnectionState.Connected;
    public int? AssociatedClientsNumber { get; set; }
    public int? Signal_dBm { get; set; }
    public int? SignalQuality { get; set; }
    public int? Noise_dBm { get; set; }
    public int? Snr { get; set; }
    public int? Throughput_KBps { get; set; }
}
