/*
 * Telemetry settings read from one product over SNMP: collection switches and interval, wireless
 * scan, wireless data and GPS collection flags, transfer switch, server port, transfer interval
 * and maximum buffer size.
 */
namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp
{
    public class SnmpTelemetrySettingStateFetchingResponse
    {
        public string ProductId { get; set; }

        public bool IsTelemetryCollectionEnabled { get; set; }

        public int TelemetryCollectionInterval_S { get; set; }

        public bool IsTelemetryWirelessScanlEnabled { get; set; }

        public bool IsTelemetryWirelessDataCollectionEnabled { get; set; }

        public bool IsTelemetryGpsDataCollectionEnabled { get; set; }

        public bool IsTelemetryTransferEnabled { get; set; }

        public int TelemetryServerPort { get; set; }

        public int TelemetryTransferInterval_S { get; set; }

        public int TelemetryMaxBufferSize { get; set; }

        /// <summary>
        /// Tells a real answer apart from a response left at its default values.
        /// </summary>
        public bool IsResponseReceived { get; set; }
    }
}
