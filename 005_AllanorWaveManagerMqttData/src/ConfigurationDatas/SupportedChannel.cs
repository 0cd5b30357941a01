using Allanor.WaveManager.MqttData.Enums;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.MqttData.ConfigurationDatas
{
    /// <summary>
    /// Definition of a supported band, containing supported WiFi modes, channel widths and channels
    /// </summary>
    public class SupportedBand
    {
        /// <summary>
        /// Supported band. See TEncoding descriptions for possible values
        /// </summary>
        public EBand        Band     { get; set; }
        /// <summary>
        /// Description of the supported band
        /// </summary>
        public string?      Description { get; set; }
        /// <summary>
        /// List of supported WiFi modes
        /// </summary>
        public List<SupportedWiFiMode>? SupportedWiFiModes { get; set; }
    }

    /// <summary>
    /// Definition of a supported channel
    /// </summary>
    public class SupportedChannel
    {
        /// <summary>
        /// Channel number
        /// </summary>
        public int          Channel { get; set; }
        /// <summary>
        /// Description of the channel. Example: ch36 for a channel number 36
        /// </summary>
        public string?      Description { get; set; }
        /// <summary>
        /// Maximum transmit power in dBm
        /// </summary>
        public int          MaximalTransmitPower_dBm { get; set; }
        /// <summary>
        /// Channel frequency, in GHz
        /// </summary>
        public double       Frequency_GHz { get; set; }
        /// <summary>
        /// DFS state for a channel
        /// </summary>
        public EDfsState    DFSState { get; set; }
    }
    
    /// <summary>
    /// Definition of a supported channel width
    /// </summary>
    public class SupportedChannelWidth
    {
        /// <summary>
        /// Channel width. See TEncoding descriptions for possible values
        /// </summary>
        public EChannelWidth ChannelWidth { get; set; }
        /// <summary>
        /// Description of the channel width
        /// </summary>
        public string?      Description { get; set; }
        /// <summary>
        /// List of supported primary channels
        /// </summary>
        public List<SupportedChannel>? SupportedPrimaryChannels { get; set; }
        /// <summary>
        /// List of supported primary wide segments
        /// </summary>
        public List<SupportedPrimaryWideSegment>? SupportedPrimaryWideSegments { get; set; }
    }

    /// <summary>
    /// Definition of a supported channel for a primary segment
    /// </summary>
    public class SupportedPrimarySegmentChannel
    {
        /// <summary>
        /// Channel number
        /// </summary>
        public int          Channel { get; set; }
        /// <summary>
        /// Description of the channel. Example: ch36 for a channel number 36
        /// </summary>
        public string?      Description { get; set; }
        /// <summary>
        /// Maximum transmit power in dBm
        /// </summary>
        public int          MaximalTransmitPower_dBm { get; set; }
        /// <summary>
        /// Channel frequency, in GHz
        /// </summary>
        public double       Frequency_GHz { get; set; }
        /// <summary>
        /// DFS state for a channel
        /// </summary>
        public EDfsState    DFSState { get; set; }
        /// <summary>
        /// Supported channels for a secondary wide segment
        /// </summary>
        public List<SupportedChannel>? SupportedSecondaryWideSegments { get; set; }
    }

    /// <summary>
    /// Definition of a supported primary wide segment
    /// </summary>
    public class SupportedPrimaryWideSegment
    {
        /// <summary>
        /// Channel number
        /// </summary>
        public int          Channel { get; set; }
        /// <summary>
        /// Description of the channel. Example: ch36 for a channel number 36
        /// </summary>
        public string?      Description { get; set; }
        /// <summary>
        /// Maximum transmit power in dBm
        /// </summary>
        public int          MaximalTransmitPower_dBm { get; set; }
        /// <summary>
        /// Channel frequency, in GHz
        /// </summary>
        public double       Frequency_GHz { get; set; }
        /// <summary>
        /// DFS state for a channel
        /// </summary>
        public EDfsState    DFSState { get; set; }
        /// <summary>
        /// Supported channels for the primary wide segment
        /// </summary>
        public List<SupportedPrimarySegmentChannel>? SupportedPrimarySegmentChannels { get; set; }
    }

    /// <summary>
    /// Definition of a supported WiFi mode
    /// </summary>
    public class SupportedWiFiMode
    {
        /// <summary>
        /// WiFi mode. See TEncoding descriptions for possible values
        /// </summary>
        public EWiFiMode    WiFiMode { get; set; }
        /// <summary>
        /// Description of the WiFi mode
        /// </summary>
        public string?      Description { get; set; }
        /// <summary>
        /// List of supported channel widths
        /// </summary>
        public List<SupportedChannelWidth>? SupportedChannelWidths { get; set; }
    }
}
