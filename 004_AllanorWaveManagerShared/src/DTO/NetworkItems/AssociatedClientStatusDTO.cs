namespace Allanor.WaveManager.Shared.DTO.NetworkItems;

using Allanor.WaveManager.Shared.Enums;

/// <summary>
/// The latest connection data of an associated client. Unlike the interface records, the signal,
/// noise and SNR values are not nullable, so 0 is sent when they are missing.
/// </summary>
public class AssociatedClientStatusDTO
{
    /// <summary>
    /// Get/set the connected ssid
    /// </summary>
    public string Ssid { get; set; }

    /// <summary>
    /// Get/set the connected bssid
    /// </summary>
    public string BSsid { get; set; }

    /// <summary>
    /// Get/set the channel
    /// </summary>
    public int Channel { get; set; }

    /// <summary>
    /// Get/set the signal power in dBm
    /// </summary>
    public int Signal_dBm { get; set; }

    /// <summary>
    /// Get/set the signal quality
    /// </summary>
    public int? SignalQuality { get; set; }

    /// <summary>
    /// Get/set the noise in dBm
    /// </summary>
    public int Noise_dBm { get; set; }

    /// <summary>
    /// Get/set the signal noise ratio
    /// </summary>
    public int Snr { get; set; }

    /// <summary>
    /// Get/set the connection state
    /// </summary>
    public EConnectionState ConnectionState { get; set; }

    /// <summary>
    /// Get/set the last connection date and time (UTC)
    /// </summary>
    public DateTime LastConnectionDateTime_Utc { get; set; }

    /// <summary>
    /// Get/set the product id.
    /// </summary>
    public string ProductId { get; set; }

    /// <summary>
    /// Get/set the wireless interface's id.
    /// </summary>
    public int WirelessInterfaceId { get; set; }

    /// <summary>
    /// Get/set the last state update date and time (UTC)
    /// </summary>
    public DateTime LastUpdateDateTime_Utc { get; set; }
}
