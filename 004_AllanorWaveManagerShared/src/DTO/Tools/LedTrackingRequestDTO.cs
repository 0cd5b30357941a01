/*
 * Turns LED tracking on or off for products, with an optional duration.
 */
namespace Allanor.WaveManager.Shared.DTO.Tools;

public class LedTrackingRequestDTO
{
    public bool IsActive { get; set; }
    public int? Duration { get; set; }
    public string[] ProductIds { get; set; }
}
