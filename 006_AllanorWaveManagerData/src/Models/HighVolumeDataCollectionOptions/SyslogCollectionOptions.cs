/*
 * Optional minimum syslog severity; null means no minimum level is set here.
 */
using Allanor.WaveManager.Shared.Enums;
using System.Text.Json.Serialization;

namespace Allanor.WaveManager.Data.Models.HighVolumeDataCollectionOptions
{
    public class SyslogCollectionOptions
    {
        public ESyslogSeverityLevel? MinimumSeverityLevel { get; set; }
    }
}
