/*
 * Converts status messages from the MqttData.Statuses types into the application's status models,
 * with one static method per status kind. Most methods copy fields and take the message's UTC time
 * as the production time. The network method replaces null strings and lists with empty values,
 * the cellular method bounds its signal readings through NormalizeSignalValue, and the GNSS method
 * derives a validity state. The associated client method caps noise and fills in SNR using
 * MAXIMUM_NOISE_VALUE. The methods share nothing beyond the constants.
 */
using Allanor.WaveManager.Data.Models.Factories;
using Allanor.WaveManager.Data.Models.NetworkDatas;
using Allanor.WaveManager.Data.Models.Statuses;
using Allanor.WaveManager.Data.Models.Tools;
using Allanor.WaveManager.MqttData.ConfigurationDatas;
using Allanor.WaveManager.MqttData.Statuses;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Data.Models.Factories
{
    public static class StatusModelFactory
    {
        #region Constants

        /// <summary>
        /// Noise ceiling in dBm for associated clients: reported noise at or above -95 is replaced
        /// by -95. When no positive SNR is reported, SNR is estimated as signal minus this value.
        /// </summary>
        public const int MAXIMUM_NOISE_VALUE = -95;
        public const int MINIMUM_SNR_VALUE = 0;

        #endregion

        #region Methods

        /// <summary>
        /// Address entries are rebuilt with null strings replaced by empty ones and a missing IPv6
        /// prefix length set to 64. Missing lists become empty lists and a missing MAC address
        /// becomes an empty string.
        /// </summary>
        public static NetworkInterfaceStatus CreateNetworkInterfaceStatus(NetworkStatus networkStatus)
        {
            return new NetworkInterfaceStatus
            {
                ProductionDateTime_Utc = networkStatus.DateTime_Utc,
                IPv4Addresses = networkStatus.IPv4Addresses?.Select(ipv4AddressData => new IPv4AddressData
                {
                    IPv4Address = ipv4AddressData.IPv4Address ?? string.Empty,
                    IPv4Mask = ipv4AddressData.IPv4Mask ?? string.Empty
                }).ToList() ?? [],
                IPv4Gateway = networkStatus.IPv4Gateway ?? string.Empty,
                IPv4DnsAddresses = networkStatus.IPv4DnsAddresses ?? [],
                IPv6Addresses = networkStatus.IPv6Addresses?.Select(ipv6AddressData => new IPv6AddressData
                {
                    IPv6Address = ipv6AddressData.IPv6Address ?? string.Empty,
                    IPv6PrefixLength = ipv6AddressData.IPv6PrefixLength ?? 64
                }).ToList() ?? [],
                IPv6Gateway = networkStatus.IPv6Gateway ?? string.Empty,
                MacAddress = networkStatus.MACAddress ?? string.Empty
            };
        }

        /// <summary>
        /// Copies the fields with no defaulting or bounding; values pass through as received, with
        /// SNR mapped onto Snr.
        /// </summary>
        public static WirelessInterfaceStatus CreateWirelessInterfaceStatus(WirelessStatus wirelessStatus)
        {
            return new WirelessInterfaceStatus
            {
                ProductionDateTime_Utc = wirelessStatus.DateTime_Utc,
                BSsid = wirelessStatus.BSsid,
                ChannelWidth = wirelessStatus.ChannelWidth,
                PrimaryChannel = wirelessStatus.PrimaryChannel,
                PrimaryWideSegment = wirelessStatus.PrimaryWideSegment,
                SecondaryWideSegment = wirelessStatus.SecondaryWideSegment,
                SecondaryChannel = wirelessStatus.SecondaryChannel,
                ConnectionState = wirelessStatus.ConnectionState,
                AssociatedClientsNumber = wirelessStatus.AssociatedClientsNumber,
                Signal_dBm = wirelessStatus.Signal_dBm,
                SignalQuality = wirelessStatus.SignalQuality,
                Noise_dBm = wirelessStatus.Noise_dBm,
                Snr = wirelessStatus.SNR,
                Throughput_KBps = wirelessStatus.Throughput_KBps
            };
        }

        /// <summary>
        /// The state is Valid only when latitude is present and not exactly zero. Longitude is not
        /// checked, so a latitude of 0 with a longitude of 12.5 counts as NotValid. Coordinates,
        /// speed and course are copied as received.
        /// </summary>
        public static GnssStatus CreateGnssStatus(GNSSStatus gnssStatus)
        {
            var gnssModel = new GnssStatus
            {
                ProductionDateTime_Utc = gnssStatus.DateTime_Utc,
                GnssState = gnssStatus.Latitude is not null && gnssStatus.Latitude != 0 ? EGnssState.Valid : EGnssState.NotValid,
                Latitude = gnssStatus.Latitude,
                Longitude = gnssStatus.Longitude,
                Altitude = gnssStatus.Altitude,
                Speed_Kmh = gnssStatus.Speed_Kmh,
                CourseDirection = gnssStatus.CourseDirection
            };
            return gnssModel;
        }

        /// <summary>
        /// Each radio reading goes through NormalizeSignalValue with its own bounds: -200 to 0 for
        /// signal and RSRP, -50 to 0 for RSRQ, and -50 to 100 for SINR. Identity and counter fields
        /// are copied unchanged.
        /// </summary>
        public static CellularElementStatus CreateCellularElementStatus(CellularStatus cellularStatus)
        {
            return new CellularElementStatus
            {
                ProductionDateTime_Utc = cellularStatus.DateTime_Utc,
                CurrentSim = cellularStatus.CurrentSim,
                Signal_dBm = cellularStatus.Signal_dBm.NormalizeSignalValue(-200, 0),
                RSRP_dBm = cellularStatus.RSRP_dBm.NormalizeSignalValue(-200, 0),
                RSRQ_dB = cellularStatus.RSRQ_dB.NormalizeSignalValue(-50, 0),
                SINR_dB = cellularStatus.SINR_dB.NormalizeSignalValue(-50, 100),
                DataCount = cellularStatus.DataCount,
                RegisterState = cellularStatus.RegisterState,
                SimSwitchMode = cellularStatus.SimSwitchMode,
                Operator = cellularStatus.Operator,
                IMEI = cellularStatus.IMEI,
                CellularModel = cellularStatus.CellularModel,
                MacAddress = cellularStatus.MACAddress
            };
        }

        /// <summary>
        /// Noise is capped at MAXIMUM_NOISE_VALUE, so -100 stays -100 while -90 becomes -95. A
        /// positive reported SNR is kept; otherwise SNR is derived from the signal, so a signal of
        /// -60 with an SNR of 0 gives -60 - (-95) = 35. The client is always marked Connected, with
        /// the current UTC time as its last connection. The product and wireless interface ids come
        /// from the caller.
        /// </summary>
        public static AssociatedClientStatus CreateAssociatedClientStatus(string productId, int wirelessInterfaceId, AssociationStatus associationStatus)
        {
            return new AssociatedClientStatus
            {

                Ssid = associationStatus.Ssid,
                BSsid = associationStatus.BSsid,

                Channel = associationStatus.Channel,
                Signal_dBm = associationStatus.Signal_dBm,
                SignalQuality = associationStatus.SignalQuality,
                Noise_dBm = associationStatus.Noise_dBm < MAXIMUM_NOISE_VALUE
                    ? associationStatus.Noise_dBm
                    : MAXIMUM_NOISE_VALUE,
                Snr = associationStatus.SNR > 0
                    ? associationStatus.SNR
                    : associationStatus.Signal_dBm - MAXIMUM_NOISE_VALUE,

                ConnectionState = EConnectionState.Connected,
                LastConnectionDateTime_Utc = DateTime.UtcNow,

                ProductId = productId,
                WirelessInterfaceId = wirelessInterfaceId,
            };
        }

        /// <summary>
        /// Two MeshLinkStatus types are in scope, so the model and the message types are fully
        /// qualified. The caller supplies the product id and every other field is copied.
        /// </summary>
        public static Statuses.MeshLinkStatus CreateMeshLinkStatus(string productId, MqttData.Statuses.MeshLinkStatus meshLinkStatus)
        {
            return new Statuses.MeshLinkStatus
            {
                ProductionDateTime_Utc = meshLinkStatus.DateTime_Utc,
                ProductId = productId,
                WirelessInterfaceName = meshLinkStatus.WirelessInterfaceName,
                MeshId = meshLinkStatus.MeshId,
                Metric = meshLinkStatus.Metric,
                DiscoveryTimeout = meshLinkStatus.DiscoveryTimeout,
                DiscoveryRetries = meshLinkStatus.DiscoveryRetries,
                State = meshLinkStatus.State,
                DestinationMacAddress = meshLinkStatus.DestinationMACAddress,
                NextHopMacAddress = meshLinkStatus.NextHopMACAddress
            };
        }

        /// <summary>
        /// Processed, dropped and error packet counts map onto the model's _Ps fields, and RX and
        /// TX speeds are copied as received.
        /// </summary>
        public static BandwidthItemStatus CreateBandwidthItemStatus(BandwidthStatus bandwidthStatus)
        {
            return new BandwidthItemStatus
            {
                ProductionDateTime_Utc = bandwidthStatus.DateTime_Utc,
                RXSpeed_Bs = bandwidthStatus.RXSpeed_Bs,
                TXSpeed_Bs = bandwidthStatus.TXSpeed_Bs,
                RXProcessed_Ps = bandwidthStatus.RXProcessedPackets,
                TXProcessed_Ps = bandwidthStatus.TXProcessedPackets,
                RXDropped_Ps = bandwidthStatus.RXDroppedPackets,
                TXDropped_Ps = bandwidthStatus.TXDroppedPackets,
                RXError_Ps = bandwidthStatus.RXErrorPackets,
                TXError_Ps = bandwidthStatus.TXErrorPackets
            };
        }

        #endregion
    }
}
