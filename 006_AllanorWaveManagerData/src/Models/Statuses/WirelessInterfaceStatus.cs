/*
 * Current state of one wireless interface, with a comparison that ignores part of the channel
 * layout.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Data.Models.Statuses
{
    public class WirelessInterfaceStatus : BaseStatusModel<WirelessInterfaceStatus>
    {
        public string BSsid { get; set; } = string.Empty;
        /// <summary>
        /// -1 marks a channel that has not been reported.
        /// </summary>
        public int PrimaryChannel { get; set; } = -1;
        public EChannelWidth ChannelWidth { get; set; }
        public int? PrimaryWideSegment { get; set; }
        public int? SecondaryWideSegment { get; set; }
        public int? SecondaryChannel { get; set; }
        public EConnectionState ConnectionState { get; set; }
        /// <summary>
        /// True only for the Connected state. Any other connection state reads as not connected.
        /// </summary>
        public bool IsConnected => ConnectionState == EConnectionState.Connected;
        public int? AssociatedClientsNumber { get; set; }
        public int? Signal_dBm { get; set; }
        public int? SignalQuality { get; set; }
        public int? Noise_dBm { get; set; }
        public int? Snr { get; set; }
        public int? Throughput_KBps { get; set; }

        /// <summary>
        /// ChannelWidth and both wide segments are left out of the comparison, so a change only in
        /// those fields counts as equal. Nullable fields compare equal when both sides are null.
        /// </summary>
        public override bool IsStatusEquals(WirelessInterfaceStatus wirelessInterfaceState)
        {
            return BSsid == wirelessInterfaceState.BSsid
                && ConnectionState == wirelessInterfaceState.ConnectionState
                && AssociatedClientsNumber == wirelessInterfaceState.AssociatedClientsNumber
                && Signal_dBm == wirelessInterfaceState.Signal_dBm
                && SignalQuality == wirelessInterfaceState.SignalQuality
                && Noise_dBm == wirelessInterfaceState.Noise_dBm
                && Snr == wirelessInterfaceState.Snr
                && Throughput_KBps == wirelessInterfaceState.Throughput_KBps

                && PrimaryChannel == wirelessInterfaceState.PrimaryChannel
                && SecondaryChannel == wirelessInterfaceState.SecondaryChannel;
        }
    }
}
