using Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Client.Components.UpdateComponents.ViewModels
{
    /// <summary>
    /// Tracks, for each radio setting, whether it is selected and its new value; each flag gates
    /// its value into the request.
    /// </summary>
    public class WirelessElementUpdateDataVM
    {
        /// <summary>
        /// Gets and sets if the new State should be applied.
        /// </summary>
        public bool IsStateFieldSelected { get; set; } = false;

        /// <summary>
        /// Gets or sets the wireless element new state.
        /// </summary>
        public EState? State { get; set; }



        /// <summary>
        /// Gets and sets if the new Band should be applied.
        /// </summary>
        public bool IsBandFieldSelected { get; set; } = false;

        /// <summary>
        /// Gets or sets the wireless element new Band.
        /// </summary>
        public EBand? Band { get; set; }



        /// <summary>
        /// Gets and sets if the new WiFi mode should be applied.
        /// </summary>
        public bool IsWiFiModeFieldSelected { get; set; } = false;

        /// <summary>
        /// Gets or sets the wireless element new WiFi mode.
        /// </summary>
        public EWiFiMode? WiFiMode { get; set; }



        /// <summary>
        /// Gets and sets if the new channel width should be applied.
        /// </summary>
        public bool IsChannelWidthFieldSelected { get; set; } = false;

        /// <summary>
        /// Gets or sets the wireless element new Channel width.
        /// </summary>
        public EChannelWidth? ChannelWidth { get; set; }



        /// <summary>
        /// Gets and sets if the new primary channel should be applied.
        /// </summary>
        public bool IsPrimaryChannelFieldSelected { get; set; } = false;

        /// <summary>
        /// Gets or sets the wireless element new primary channel.
        /// </summary>
        public int? PrimaryChannel { get; set; }



        /// <summary>
        /// Gets and sets if the new maximal transmit power should be applied.
        /// </summary>
        public bool IsMaximalTransmitPowerFieldSelected { get; set; } = false;

        /// <summary>
        /// Gets or sets the wireless element new maximal transmit powerr.
        /// </summary>
        public int? MaximalTransmitPower_dBm { get; set; }


        /// <summary>
        /// Checks if any field has been selected for update.
        /// </summary>
        /// <returns>
        /// True if any field has been selected for update, false otherwise.
        /// </returns>
        public bool HasAnySelectedUpdateField()
            => IsStateFieldSelected || IsBandFieldSelected || IsWiFiModeFieldSelected || IsChannelWidthFieldSelected
                || IsPrimaryChannelFieldSelected || IsMaximalTransmitPowerFieldSelected;

        /// <summary>
        /// Gets the DTO associated to the modifications. The selected fields of the ViewModel are included.
        /// </summary>
        /// <returns>The UpdateDTO of the ViewModel.</returns>
        public WirelessElementUpdateRequestDTO GetUpdateRequestDTO()
        {
            // Only selected fields are copied; a selected field whose value is still null is also
            // sent as null, so it is indistinguishable from an unselected one.
            return new WirelessElementUpdateRequestDTO
            {
                State = IsStateFieldSelected ? State : null,
                Band = IsBandFieldSelected ? Band : null,
                WiFiMode = IsWiFiModeFieldSelected ? WiFiMode : null,
                ChannelWidth = IsChannelWidthFieldSelected ? ChannelWidth : null,
                PrimaryChannel = IsPrimaryChannelFieldSelected ? PrimaryChannel : null,
                MaximalTransmitPower_dBm = IsMaximalTransmitPowerFieldSelected ? MaximalTransmitPower_dBm : null
            };
        }
    }
}
