using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.MqttData.Actions
{
    /// <summary>
    /// Options for syslog collection: the lowest severity level to include and a Delay_M value.
    /// </summary>
    public class SyslogCollectionRequestOptions
    {
        public ESyslogSeverityLevel MinimumSeverityLevel    { get; set; }
        public int                  Delay_M                 { get; set; }
    }
}
