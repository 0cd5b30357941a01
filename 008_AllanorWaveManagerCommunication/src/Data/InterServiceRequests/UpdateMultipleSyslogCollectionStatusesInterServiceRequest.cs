/*
 * Reuses the high-volume collection update and adds an optional minimum syslog severity; null
 * leaves it unset.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Communication.Data.InterServiceRequests;

public class UpdateMultipleSyslogCollectionStatusesInterServiceRequest : UpdateMultipleHighVolumeDataCollectionStatusesInterServiceRequest
{
    public ESyslogSeverityLevel? MinimumSeverityLevel { get; set; }
}
