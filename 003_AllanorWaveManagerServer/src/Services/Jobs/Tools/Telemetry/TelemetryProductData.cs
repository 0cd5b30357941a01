/*
 * Holds the product identity, protocol version and status taken from a package's Information
 * entry.
 */
namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Telemetry
{
    public class TelemetryProductData
    {
        public string ProductId { get; set; }

        public string Version { get; set; }

        public int Status { get; set; }

    }
}
