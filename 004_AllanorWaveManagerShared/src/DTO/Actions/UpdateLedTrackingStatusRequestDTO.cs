/*
 * Switches LED tracking on or off for one product; the optional duration is in minutes, unlike the
 * hour-based collection requests.
 */
using Allanor.WaveManager.Shared.DTO.Multiple;
using System.ComponentModel.DataAnnotations;

namespace Allanor.WaveManager.Shared.DTO.Actions
{
    public class UpdateLedTrackingStatusRequestDTO
    {
        public bool IsActive { get; set; }

        public int? Duration_M { get; set; }

        public string ProductId { get; set; }


    }
}
