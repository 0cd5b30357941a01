/*
 * Single-product syslog collection switch; it adds an optional minimum severity level to the
 * inherited on/off, hour duration and ProductId fields.
 */
using Allanor.WaveManager.Shared.DTO.Multiple;
using Allanor.WaveManager.Shared.Enums;
using System.ComponentModel.DataAnnotations;

namespace Allanor.WaveManager.Shared.DTO.Actions
{
    public class UpdateSyslogCollectionStatusRequestDTO : UpdateHighVolumeDataCollectionStatusRequestDTO
    {
        public ESyslogSeverityLevel? MinimumSeverityLevel { get; set; }
    }
}
