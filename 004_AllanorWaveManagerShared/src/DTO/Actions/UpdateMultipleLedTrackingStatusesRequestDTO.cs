/*
 * Multi-product form of the LED tracking switch; the targets come from the inherited item list,
 * with the duration in minutes.
 */
using Allanor.WaveManager.Shared.DTO.Multiple;
using System.ComponentModel.DataAnnotations;

namespace Allanor.WaveManager.Shared.DTO.Actions
{
    public class UpdateMultipleLedTrackingStatusesRequestDTO : MultipleItemRequestDTO
    {
        public bool IsActive { get; set; }

        public int? Duration_M { get; set; }
    }
}
