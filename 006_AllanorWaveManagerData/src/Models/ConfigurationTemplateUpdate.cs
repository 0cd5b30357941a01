/*
 * Update kind that carries configuration template data and always reports that applying it needs a
 * reboot.
 */
using Allanor.WaveManager.Data.Models.Updates;
using System.ComponentModel.DataAnnotations.Schema;

namespace Allanor.WaveManager.Data.Models
{
    public class ConfigurationTemplateUpdate : Update
    {
        public ConfigurationTemplateUpdateData Data { get; set; } = null!;

        /// <summary>
        /// Computed, so excluded from database mapping.
        /// </summary>
        [NotMapped]
        public override bool NeedsReboot => true;
    }
}
