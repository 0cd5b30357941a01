/*
 * Reports, per product, whether the telemetry session is active and any error message.
 */
namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Telemetry
{
    public class TelemetrySessionState
    {
        public string ProductId { get; set; }

        public bool IsTelemetrySessionActive { get; set; }

        public string TelemetrySessionErrorMessage { get; set; }
    }
}
