/*
 * Requested radio settings for one wireless element: state, label, band, Wi-Fi mode, channel
 * width, primary channel, wide segments and maximum transmit power in dBm, each nullable so it can
 * be left unset.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Data.Models.Updates;
public class WirelessElementUpdateData
{
	#region Properties

	public EState? State { get; set; }
	public string Label { get; set; }
	public EBand? Band { get; set; }
	public EWiFiMode? WiFiMode { get; set; }
	public EChannelWidth? ChannelWidth { get; set; }
	public int? PrimaryChannel { get; set; }
	public int? PrimaryWideSegment { get; set; }
	public int? SecondaryWideSegment { get; set; }
	public int? MaximalTransmitPower_dBm { get; set; }

	#endregion
}
