/*
 * Abstract base for switching data collection on several products at once, with the targets
 * inherited and an optional duration in hours.
 */
using System.ComponentModel.DataAnnotations;
using Allanor.WaveManager.Shared.DTO.Multiple;

namespace Allanor.WaveManager.Shared.DTO.Actions;

public abstract class UpdateMultipleHighVolumeDataCollectionStatusesRequestDTO : MultipleItemRequestDTO
{
    public bool IsActive { get; set; }

    public int? Duration_H { get; set; }

}
