/*
 * Radio-level update for one wireless element identified by Name: state, label, band, Wi-Fi mode,
 * channel width, primary channel and wide-segment numbers, and maximal transmit power. All are
 * nullable, so any unset value stays null.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.MqttData.Updates
{
    public class WirelessElementUpdateRequestData
    {
        #region Properties

        public string? Name { get; set; }
        public EState? State { get; set; }
        public string? Label { get; set; }
        public EBand? Band { get; set; }
        public EWiFiMode? WiFiMode { get; set; }
        public EChannelWidth? ChannelWidth { get; set; }
        public int? PrimaryChannel { get; set; }
        public int? PrimaryWideSegment { get; set; }
        public int? SecondaryWideSegment { get; set; }
        public int? MaximalTransmitPower_dBm { get; set; }
        #endregion
    }
}
