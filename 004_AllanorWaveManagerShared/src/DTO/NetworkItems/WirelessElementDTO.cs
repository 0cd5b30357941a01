namespace Allanor.WaveManager.Shared.DTO.NetworkItems;

using Allanor.WaveManager.Shared.DTO.Status;
using Allanor.WaveManager.Shared.Enums;

/// <summary>
/// This class defines a wireless element. Wireless elements are running interfaces on a product.
/// </summary>
public class WirelessElementDTO : ElementDTO
{
    /// <summary>
    /// Get/set the wireless element's band
    /// </summary>
    public EBand Band { get; set; }

    /// <summary>
    /// Get/set the Wi-Fi Mode
    /// </summary>
    public EWiFiMode WiFiMode { get; set; }

    /// <summary>
    /// Get/set the channel width
    /// </summary>
    public EChannelWidth ChannelWidth { get; set; }

    /// <summary>
    /// Get/set the primary channel number.
    /// </summary>
    public int PrimaryChannel { get; set; }

    /// <summary>
    /// Get/set the maximal transmit power in dBm
    /// </summary>
    public int? MaximalTransmitPower_dBm { get; set; }
}
