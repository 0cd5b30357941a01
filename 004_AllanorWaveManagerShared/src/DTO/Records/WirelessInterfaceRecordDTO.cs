namespace Allanor.WaveManager.Shared.DTO.Records;

using Allanor.WaveManager.Shared.Enums;

/// <summary>
/// One timestamped measurement of a wireless interface. WirelessInterfaceId and ProductId link it
/// to its interface.
/// </summary>
public class WirelessInterfaceRecordDTO
{
    /// <summary>
    /// This is the colour used when a null or empty colour is assigned to BSsidChartColor.
    /// </summary>
    public const string DEFAULT_CHART_COLOR = "#5C5C5C";

    /// <summary>
    /// This field stays null until the setter runs, so the getter can return null on a fresh
    /// instance.
    /// </summary>
    private string? _bssidChartColort;

    /// <summary>
    /// Get/set the unique id
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Get/set the reception date and time (UTC time in ISO8601 format)
    /// </summary>
    public DateTime ReceptionDateTime_Utc { get; set; }

    /// <summary>
    /// Get/set the production date and time (UTC time in ISO8601 format)
    /// </summary>
    public DateTime ProductionDateTime_Utc { get; set; }

    /// <summary>
    /// Get/set the BSSID used
    /// </summary>
    public string? BSsid { get; set; }

    /// <summary>
    /// Get/set the chart color of the BSSID
    /// </summary>
    public string? BSsidChartColor
    {
        get
        {
            return _bssidChartColort;
        }
        set
        {
            // Null and empty values both fall back to the default colour, so once the colour has
            // been set it is never empty.
            if (string.IsNullOrEmpty(value))
            {
                _bssidChartColort = DEFAULT_CHART_COLOR;
            }
            else
            {
                _bssidChartColort = value;
            }
        }
    }

    /// <summary>
    /// Get/set the channel width of the primary channel
    /// </summary>
    public EChannelWidth ChannelWidth { get; set; }

    /// <summary>
    /// Get/set the primary channel number
    /// </summary>
    public int PrimaryChannel { get; set; }

    /// <summary>
    /// Get/set the primary wide segment channel number
    /// </summary>
    public int? PrimaryWideSegment { get; set; }

    /// <summary>
    /// Get/set the secondary wide segment channel number
    /// </summary>
    public int? SecondaryWideSegment { get; set; }

    /// <summary>
    /// Get/set the secondary channel number
    /// </summary>
    public int? SecondaryChannel { get; set; }

    /// <summary>
    /// Get/set the connection state
    /// </summary>
    public EConnectionState ConnectionState { get; set; }

    /// <summary>
    /// Indicate if the wireless interface is connected
    /// </summary>
    public bool IsConnected => ConnectionState == EConnectionState.Connected;

    /// <summary>
    /// For an Access Point, get the number of clients associated
    /// </summary>
    public int? AssociatedClientsNumber { get; set; }

    /// <summary>
    /// Get/set the signal power (in dBm)
    /// </summary>
    public int? Signal_dBm { get; set; }

    /// <summary>
    /// Get/set the link quality
    /// </summary>
    public int? SignalQuality { get; set; }

    /// <summary>
    /// Get/set the noise (in dBm)
    /// </summary>
    public int? Noise_dBm { get; set; }

    /// <summary>
    /// Get/set the Signal Noise Ratio
    /// </summary>
    public int? Snr { get; set; }

    /// <summary>
    /// Get/set the throughput in KBytes per second
    /// </summary>
    public int? Throughput_KBps { get; set; }

    /// <summary>
    /// Get/set the related wireless interface.
    /// </summary>
    public int WirelessInterfaceId { get; set; }

    /// <summary>
    /// Get/set the related product id.
    /// </summary>
    public string ProductId { get; set; }
}
