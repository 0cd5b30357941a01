using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Data.Models
{
    /// <summary>
    /// Class defining a wireless element.
    /// </summary>
    public class WirelessElement : Element
    {
        #region Properties

        /// <summary>
        /// <see cref="EBand"/>
        /// Band of the wireless element.
        /// </summary>
        public EBand Band { get; set; }

        /// <summary>
        /// <see cref="EWiFiMode"/>
        /// WiFi mode of the wireless element.
        /// </summary>
        public EWiFiMode WiFiMode { get; set; }

        /// <summary>
        /// <see cref="EChannelWidth"/>
        /// Channel width of the wireless element.
        /// </summary>
        public EChannelWidth ChannelWidth { get; set; }

        /// <summary>
        /// Primary channel of the wireless element.
        /// </summary>
        public int PrimaryChannel { get; set; }

        /// <summary>
        /// Primary wide segment (only used if channel width is set to 80+80 MHz).
        /// </summary>
        public int? PrimaryWideSegment { get; set; }

        /// <summary>
        /// Second wide segment (only used if channel width is set to 80+80 MHz).
        /// </summary>
        public int? SecondaryWideSegment { get; set; }

        /// <summary>
        /// Maximum transmission power allowed on the wireless element (in dBm).
        /// </summary>
        public int? MaximalTransmitPower_dBm {  get; set; }

        #endregion

        #region Methods

        /// <inheritdoc/>
        public override bool IsConfigurationEquals(Element element)
        {
            // An element of any other type never equals a WirelessElement, so false is returned
            // without calling the base comparison.
            if (element is WirelessElement wirelessElement)
                return
                    base.IsConfigurationEquals(element) &&
                        Band == wirelessElement.Band &&
                        WiFiMode == wirelessElement.WiFiMode &&
                        ChannelWidth == wirelessElement.ChannelWidth &&
                        PrimaryChannel == wirelessElement.PrimaryChannel &&
                        PrimaryWideSegment == wirelessElement.PrimaryWideSegment &&
                        SecondaryWideSegment == wirelessElement.SecondaryWideSegment &&
                        MaximalTransmitPower_dBm == wirelessElement.MaximalTransmitPower_dBm;
            // This is reached when the element is not a WirelessElement.
            return false;
        }

        /// <inheritdoc/>
        public override void UpdateConfiguration(Element element)
        {
            // An element of any other type is silently ignored and this instance is left
            // unchanged, base fields included.
            if (element is WirelessElement wirelessElement)
            {
                // The base fields are copied first, and then the wireless-specific fields. This
                // keeps the update in step with IsConfigurationEquals, so both objects compare
                // equal afterwards.
                base.UpdateConfiguration(element);

                Band = wirelessElement.Band;
                WiFiMode = wirelessElement.WiFiMode;
                ChannelWidth = wirelessElement.ChannelWidth;
                PrimaryChannel = wirelessElement.PrimaryChannel;
                // The nullable segments and power are copied as they are, so a null from the
                // source clears the current value.
                PrimaryWideSegment = wirelessElement.PrimaryWideSegment;
                SecondaryWideSegment = wirelessElement.SecondaryWideSegment;
                MaximalTransmitPower_dBm = wirelessElement.MaximalTransmitPower_dBm;
            }
        }

        #endregion
    }
}
