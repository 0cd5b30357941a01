/*
 * SNMP request carrying the telemetry settings to write to a product: collection, scan, wireless
 * data and GPS flags, transfer flag, server port, intervals in seconds and maximum buffer size.
 */
namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp
{
    public class SnmpTelemetrySettingUpdateRequest : SnmpRequest
    {
        public bool IsTelemetryCollectionEnabled { get; set; }

        public int TelemetryCollectionInterval_S { get; set; }

        public bool IsTelemetryWirelessScanlEnabled { get; set; }

        public bool IsTelemetryWirelessDataCollectionEnabled { get; set; }

        public bool IsTelemetryGpsDataCollectionEnabled { get; set; }

        public bool IsTelemetryTransferEnabled { get; set; }

        public int TelemetryServerPort { get; set; }

        public int TelemetryTransferInterval_S { get; set; }

        public int TelemetryMaxBufferSize { get; set; }
    }
}
