/*
 * Reports, per product, whether its telemetry setting is compatible and whether it is valid.
 */
namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Telemetry
{
    public class TelemetrySettingState
    {
        public string ProductId { get; set; }

        public bool IsTelemetrySettingCompatible { get; set; }

        public bool IsTelemetrySettingValid { get; set; }
    }
}
