/*
 * Single-product roaming collection switch; it adds an optional maximum count of top access points
 * to the inherited on/off and hour duration.
 */
using Allanor.WaveManager.Shared.DTO.Multiple;
using Allanor.WaveManager.Shared.Enums;
using System.ComponentModel.DataAnnotations;

namespace Allanor.WaveManager.Shared.DTO.Actions
{
    public class UpdateRoamingCollectionStatusRequestDTO : UpdateHighVolumeDataCollectionStatusRequestDTO
    {
        public int? MaximumTopAccessPoints { get; set; }
    }
}
