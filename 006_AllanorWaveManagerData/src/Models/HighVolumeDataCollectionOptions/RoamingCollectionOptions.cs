/*
 * Optional limit on how many top roaming access points to collect.
 */
namespace Allanor.WaveManager.Data.Models.HighVolumeDataCollectionOptions
{
    public class RoamingCollectionOptions
    {
        public int? MaximumTopAccessPoints { get; set; }
    }
}
