/*
 * Builds log entities: application log entries from a message and its classification, and device
 * syslog entries from MQTT syslog status, each tagged with the product id.
 */
using Allanor.WaveManager.MqttData.Statuses;
using Allanor.WaveManager.Shared.Enums;
using System;
using System.Linq;

namespace Allanor.WaveManager.Data.Models.Factories
{
    public static class LogModelFactory
    {
        /// <summary>
        /// The creation time is the server's current UTC time. When no username is passed, UserName
        /// is an empty string.
        /// </summary>
        public static Wmlog CreateWmlog(string productId, string wmlogMessage, ELogItem logItem, ELogType logType, string username = "")
        {
            return new Wmlog
            {
                Description = wmlogMessage,
                CreationDateTime_Utc = DateTime.UtcNow,
                Item = logItem,
                Type = logType,
                ProductId = productId,
                UserName = username
            };
        }

        /// <summary>
        /// Creates Syslog from SyslogStatus
        /// </summary>
        public static Syslog CreateSyslog(string productId, SyslogStatus syslogStatus)
        {
            // The production time is the device's own timestamp, while the reception time is the
            // server clock when the entity is built.
            return new Syslog
            {
                Facility = syslogStatus.Facility,
                SeverityLevel = syslogStatus.SeverityLevel,
                TextLog = syslogStatus.TextLog,
                ProductionDateTime_Utc = syslogStatus.DateTime_Utc,
                ReceptionDateTime_Utc = DateTime.UtcNow,
                ProductId = productId
            };
        }
    }
}
