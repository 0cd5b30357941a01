/*
 * Multi-product roaming collection switch with an optional cap on top access points.
 */
namespace Allanor.WaveManager.Shared.DTO.Actions;

public class UpdateMultipleRoamingCollectionStatusesRequestDTO : UpdateMultipleHighVolumeDataCollectionStatusesRequestDTO
{
    public int? MaximumTopAccessPoints { get; set; }
}
