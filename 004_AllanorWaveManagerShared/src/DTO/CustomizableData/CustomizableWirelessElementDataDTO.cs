/*
 * Editable radio settings of a wireless element, added to the fields inherited from
 * CustomizableElementDataDTO.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Shared.DTO.CustomizableData
{
    /// <summary>
    /// Used to create or update fields of the WirelessElement
    /// </summary>
    public class CustomizableWirelessElementDataDTO: CustomizableElementDataDTO
    {
        public EBand Band { get; set; }
        public EWiFiMode WiFiMode { get; set; }
        public EChannelWidth ChannelWidth { get; set; }
        public int PrimaryChannel { get; set; }
        /// <summary>
        /// Unlike PrimaryChannel, both wide segments are nullable, so they can be left unset.
        /// </summary>
        public int? PrimaryWideSegment { get; set; }
        public int? SecondaryWideSegment { get; set; }
        /// <summary>
        /// Null leaves the transmit power cap unset; values are in dBm.
        /// </summary>
        public int? MaximalTransmitPower_dBm { get; set; }
    }
}
