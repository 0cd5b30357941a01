/*
 * Describes one physical interface: its name, element type, state and radio settings such as band,
 * Wi-Fi mode, channel width, channel numbers, transmit power, MTU_O and MAC address.
 */
using Allanor.WaveManager.MqttData.Enums;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.MqttData.ConfigurationDatas
{
    public class PhysicalInterfaceConfiguration
    {
        public string?                      Name                    { get; set; }
        /// <summary>
        /// Type is the only property that is not nullable, so it always holds a value. When unset,
        /// that value is the zero value of EElementType.
        /// </summary>
        public EElementType Type { get; set; }
        public string?                      Label                   { get; set; }
        public EState?                      State                   { get; set; }
        public EBand?                       Band                    { get; set; }
        public EWiFiMode?                   WiFiMode                { get; set; }
        public EChannelWidth?               ChannelWidth            { get; set; }
        /// <summary>
        /// PrimaryChannel, PrimaryWideSegment and SecondaryWideSegment have the same names as the
        /// levels of the SupportedChannelWidth hierarchy in SupportedChannel.cs.
        /// </summary>
        public int?                         PrimaryChannel          { get; set; }
        public int?                         PrimaryWideSegment      { get; set; }
        public int?                         SecondaryWideSegment    { get; set; }
        public int?                         MaximalTransmitPower_dBm { get; set; }
        public int?                         MTU_O                   { get; set; }
        public string?                      MACAddress              { get; set; }
    }
}
