/*
 * Update kind that carries firmware data; applying it always needs a reboot, a computed flag
 * excluded from database mapping.
 */
using Allanor.WaveManager.Data.Models.Updates;
using System.ComponentModel.DataAnnotations.Schema;

namespace Allanor.WaveManager.Data.Models
{
    public class FirmwareUpdate : Update
    {
        public FirmwareUpdateData Data { get; set; } = null!;

        [NotMapped]
        public override bool NeedsReboot => true;
    }
}
