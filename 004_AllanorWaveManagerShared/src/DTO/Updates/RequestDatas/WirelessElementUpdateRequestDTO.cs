using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;

/// <summary>
/// Request data DTO for a wireless element update on product system.
/// </summary>
public class WirelessElementUpdateRequestDTO: IUpdateRequestData
{
    /// <summary>
    /// State from WaveState, set it to On or Off.
    /// </summary>
    public EState? State { get; set; }
    /// <summary>
    /// Polite name to use in interface in place of item id.
    /// The label should be unique for label that's not empty.
    /// </summary>
    public string? Label { get; set; }
    /// <summary>
    /// Wireless band of the element (2.4GHz or 5Hz).
    /// </summary>
    public EBand? Band { get; set; }
    /// <summary>
    /// WiFi operational mode of the element (AP, AP repeater, Client, Ad'Hoc)
    /// </summary>
    public EWiFiMode? WiFiMode { get; set; }
    /// <summary>
    /// Width of the channel to be used.
    /// </summary>
    public EChannelWidth? ChannelWidth { get; set; }
    /// <summary>
    /// The primary channel on which the element station operates
    /// </summary>
    public int? PrimaryChannel { get; set; }
    /// <summary>
    /// The primary wide channel segment on which the element operates.
    /// This needs to be set for 40, 80 and 160 MHz channels for indicating the segment of the wide channel that contains the primary channel.
    /// </summary>
    public int? PrimaryWideSegment { get; set; }
    /// <summary>
    /// The secondary wide channel segment on which the element operates.
    /// This needs to be set for 80 and 160 MHz channels for indicating the segment of the wide channel that doesn't contain the primary channel.
    /// </summary>
    public int? SecondaryWideSegment { get; set; }
    /// <summary>
    /// The maximum transmit power (in dBm) for this element (for all transmit chains), in order to cope with regulatory transmit power limitation constraints.
    /// </summary>
    public int? MaximalTransmitPower_dBm { get; set; }
}
