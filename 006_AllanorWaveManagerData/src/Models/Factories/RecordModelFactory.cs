/*
 * Turns MQTT status messages into timestamped record entities for storage, one method per status
 * kind. Every record gets two times: the production time from the device and the reception time
 * from the server clock at mapping. Records for sub-items also take the database id of the owning
 * interface or element from the caller. Cellular readings are the only values passed through
 * SignalTools; the rest are copied as they are.
 */
using Allanor.WaveManager.Data.Models.Statuses;
using Allanor.WaveManager.Data.Models.Tools;
using Allanor.WaveManager.MqttData.Statuses;
using Allanor.WaveManager.Shared.Enums;
using System;
using System.Linq;
using System.Net.NetworkInformation;

namespace Allanor.WaveManager.Data.Models.Factories
{
    public static class RecordModelFactory
    {

        #region Status records creation

        /// <summary>
        /// Creates WirelessInterfaceRecord from WirelessStatus
        /// </summary>
        public static WirelessInterfaceRecord CreateWirelessInterfaceRecord(string productId, int wirelessInterfaceId, WirelessStatus wirelessStatus)
        {
            // Channel and radio measurements are copied directly from the status. The status field
            // SNR maps to the record property Snr.
            return new WirelessInterfaceRecord
            {
                ReceptionDateTime_Utc = DateTime.UtcNow,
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
                Throughput_KBps = wirelessStatus.Throughput_KBps,

                ProductId = productId,
                WirelessInterfaceId = wirelessInterfaceId,
            };
        }

        /// <summary>
        /// Creates GnssRecord from GnssStatus
        /// </summary>
        public static GnssRecord CreateGnssRecord(string productId, GNSSStatus gnssStatus)
        {
            // Position, speed and course are copied unchanged from the GNSS status, with no
            // conversion or validation.
            return new GnssRecord
            {
                ReceptionDateTime_Utc = DateTime.UtcNow,
                ProductionDateTime_Utc = gnssStatus.DateTime_Utc,
                GnssState = gnssStatus.GNSSState,
                Latitude = gnssStatus.Latitude,
                Longitude = gnssStatus.Longitude,
                Altitude = gnssStatus.Altitude,
                Speed_Kmh = gnssStatus.Speed_Kmh,
                CourseDirection = gnssStatus.CourseDirection,
                ProductId = productId
            };
        }

        /// <summary>
        /// Creates CellularElementRecord from CellularStatus
        /// </summary>
        public static CellularElementRecord CreateCellularElementRecord(string productId, int cellularElementId, CellularStatus cellularStatus)
        {
            // Each radio metric goes through SignalTools.NormalizeSignalValue with its own range.
            // Signal and RSRP use -200 to 0, RSRQ uses -50 to 0, and SINR uses -50 to 100.
            // Operator, SIM data and registration fields are copied as they are.
            return new CellularElementRecord
            {
                ReceptionDateTime_Utc = DateTime.UtcNow,
                ProductionDateTime_Utc = cellularStatus.DateTime_Utc,
                CurrentSim = cellularStatus.CurrentSim,
                Signal_dBm = SignalTools.NormalizeSignalValue(cellularStatus.Signal_dBm, -200, 0),
                RSRP_dBm = SignalTools.NormalizeSignalValue(cellularStatus.RSRP_dBm, -200, 0),
                RSRQ_dB = SignalTools.NormalizeSignalValue(cellularStatus.RSRQ_dB, -50, 0),
                SINR_dB = SignalTools.NormalizeSignalValue(cellularStatus.SINR_dB, -50, 100),
                DataCount = cellularStatus.DataCount,
                RegisterState = cellularStatus.RegisterState,
                SimSwitchMode = cellularStatus.SimSwitchMode,
                Operator = cellularStatus.Operator,
                ProductId = productId,
                CellularElementId= cellularElementId
            };
        }

        /// <summary>
        /// Creates BandwidthRecord from BandwidthStatus
        /// </summary>
        public static BandwidthRecord CreateBandwidthRecord(string productId, int productItemId, BandwidthStatus bandwidthStatus)
        {
            // The record is tied to a generic product item, identified by its id and by the
            // interface type reported in the status. The status packet counters are stored under
            // the record's "_Ps" property names.
            return new BandwidthRecord
            {
                ReceptionDateTime_Utc = DateTime.UtcNow,
                ProductionDateTime_Utc = bandwidthStatus.DateTime_Utc,
                RXSpeed_Bs = bandwidthStatus.RXSpeed_Bs,
                TXSpeed_Bs = bandwidthStatus.TXSpeed_Bs,
                RXProcessed_Ps = bandwidthStatus.RXProcessedPackets,
                TXProcessed_Ps = bandwidthStatus.TXProcessedPackets,
                RXDropped_Ps = bandwidthStatus.RXDroppedPackets,
                TXDropped_Ps = bandwidthStatus.TXDroppedPackets,
                RXError_Ps = bandwidthStatus.RXErrorPackets,
                TXError_Ps = bandwidthStatus.TXErrorPackets,
                ProductId = productId,
                ProductItemId = productItemId,
                ProductItemType = bandwidthStatus.InterfaceType,
            };
        }

        /// <summary>
        /// Creates RoamingRecord from RoamingStatus
        /// </summary>
        public static RoamingRecord CreateRoamingRecord(string productId, int wirelessInterfaceId, RoamingStatus roamingStatus)
        {
            // Every parsed access point is copied into a new RoamingAccessPointData, with no
            // filtering or limit on the count. TopParsedAccessPoints must not be null; an empty
            // list gives an empty TopAccessPoints.
            return new RoamingRecord
            {
                TopAccessPoints = roamingStatus.TopParsedAccessPoints.Select(rAp => new Models.RoamingDatas.RoamingAccessPointData
                {
                    BSsid = rAp.BSsid,
                    Type = rAp.Type,
                    Channel = rAp.Channel,
                    Signal_dBm = rAp.Signal_dBm,
                    SignalQuality = rAp.SignalQuality,
                    Noise_dBm = rAp.Noise_dBm,
                    SNR = rAp.SNR,
                    Throughput_KBps = rAp.Throughput_KBps
                }).ToList(),
                CompatibleAccessPointsNumber = roamingStatus.CompatibleAccessPointsNumber,
                IncompatibleAccessPointsNumber = roamingStatus.IncompatibleAccessPointsNumber,
                ProductionDateTime_Utc = roamingStatus.DateTime_Utc,
                ReceptionDateTime_Utc = DateTime.UtcNow,
                ProductId = productId,
                WirelessInterfaceId = wirelessInterfaceId,
            };
        }
        #endregion
    }
}
