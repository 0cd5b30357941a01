/*
 * Update kind carrying high-volume data collection data; unlike the other update kinds, it doesn't
 * override NeedsReboot.
 */
using Allanor.WaveManager.Data.Models.Updates;

namespace Allanor.WaveManager.Data.Models
{
    public class HighVolumeDataCollectionUpdate : Update
    {
        public HighVolumeDataCollectionUpdateData Data { get; set; } = null!;
    }
}
