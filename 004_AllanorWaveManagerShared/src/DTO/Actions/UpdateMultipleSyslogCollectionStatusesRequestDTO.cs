/*
 * Multi-product syslog collection switch; it adds an optional minimum severity level to the
 * inherited on/off and duration fields.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Shared.DTO.Actions
{
    public class UpdateMultipleSyslogCollectionStatusesRequestDTO : UpdateMultipleHighVolumeDataCollectionStatusesRequestDTO
    {
        public ESyslogSeverityLevel? MinimumSeverityLevel { get; set; }
    }
}
