/*
 * Turns telemetry on or off for the listed products.
 */
namespace Allanor.WaveManager.Shared.DTO.Tools
{
    public class TelemetryRequestDTO
    {
        public bool IsActive { get; set; }
        public string[] ProductIds { get; set; }
    }
}
