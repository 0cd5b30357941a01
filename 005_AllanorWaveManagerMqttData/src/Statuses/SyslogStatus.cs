using Allanor.WaveManager.Shared.Enums;
using System.Text.Json.Serialization;

namespace Allanor.WaveManager.MqttData.Statuses
{
    /// <summary>
    /// Syslog entry. Facility, SeverityLevel and TextLog are not serialized and come only from
    /// DeductSyslog.
    /// </summary>
    public class SyslogStatus : BaseStatus
    {
        #region Properties

        public string? Message { get; set; }
        [JsonIgnore] public ESyslogFacility Facility { get; set; }
        [JsonIgnore] public ESyslogSeverityLevel SeverityLevel { get; set; }
        [JsonIgnore]
        public string TextLog { get; set; }
        #endregion

        #region Public methods

        /// <summary>
        /// Splits "facility|severity|text", cutting only at the first two pipes so the text keeps
        /// any later ones. Example: "Daemon|Error|a|b" gives text "a|b". With fewer than 3 parts,
        /// or names that do not parse, the values fall back to Kernel, Debug and an empty text.
        /// </summary>
        public void DeductSyslog()
        {
            Facility = ESyslogFacility.Kernel;
            SeverityLevel = ESyslogSeverityLevel.Debug;
            TextLog = string.Empty;

            if (!string.IsNullOrEmpty(Message))
            {
                string[] parts = Message.Split('|');

                if (parts.Length >= 3)
                {
                    int firstPipeIdx = Message.IndexOf('|');
                    int secondPipeIdx = Message.IndexOf('|', firstPipeIdx + 1);

                    Facility = Enum.TryParse(Message.Substring(0, firstPipeIdx), out ESyslogFacility facilityResult) ? facilityResult : ESyslogFacility.Kernel;
                    SeverityLevel = Enum.TryParse(Message.Substring(firstPipeIdx + 1, (secondPipeIdx - firstPipeIdx - 1)), out ESyslogSeverityLevel severityResult) ? severityResult : ESyslogSeverityLevel.Debug;
                    TextLog = Message.Substring(secondPipeIdx + 1);
                }
            }
        }
        #endregion
    }
}
