/*
 * Outcome of a telemetry settings update for one product: whether it was applied, plus error text.
 */
namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp
{
    public class SnmpTelemetrySettingUpdateResponse
    {
        public string ProductId { get; set; }

        public bool IsTelemetrySettingUpdated { get; set; }

        public string ErrorMessge { get; set; }
    }
}
