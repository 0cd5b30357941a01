/*
 * Carries a product's identity and address, with two flags that start false.
 */
namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Telemetry
{
    public class TelemetryRequest
    {
        public string ProductId { get; set; }
        public string ProductIPAddress { get; set; }

        public bool IsTelemetrySettingCompatible { get; set; } = false;

        public bool IsTelemetrySessionActive { get; set; } = false;
    }
}
