/*
 * Abstract base for switching one product's data collection on or off, with an optional duration
 * in hours.
 */
using System.ComponentModel.DataAnnotations;
namespace Allanor.WaveManager.Shared.DTO.Actions;

public abstract class UpdateHighVolumeDataCollectionStatusRequestDTO  
{
    public bool IsActive { get; set; }

    public int? Duration_H { get; set; }

    public string ProductId { get; set; }
}
