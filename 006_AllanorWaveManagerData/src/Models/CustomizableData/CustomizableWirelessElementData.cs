/*
 * Extends the customizable element settings with radio settings; band, mode, width and primary
 * channel always hold a value.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Data.Models.CustomizableData;

public class CustomizableWirelessElementData : CustomizableElementData
{
    public EBand Band { get; set; }
    public EWiFiMode WiFiMode { get; set; }
    public EChannelWidth ChannelWidth { get; set; }
    public int PrimaryChannel { get; set; }
    /// <summary>
    /// Both wide segments and the power limit are nullable, so they may stay unset.
    /// </summary>
    public int? PrimaryWideSegment { get; set; }
    public int? SecondaryWideSegment { get; set; }
    public int? MaximalTransmitPower_dBm { get; set; }
}
