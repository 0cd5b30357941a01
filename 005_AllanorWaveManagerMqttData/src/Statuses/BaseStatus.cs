/*
 * Common base of every status record: an EStatusType tag and a UTC timestamp.
 */
using Allanor.WaveManager.MqttData.Enums;
using Allanor.WaveManager.Shared.Tools;
using System.Text.Json.Serialization;

namespace Allanor.WaveManager.MqttData.Statuses
{
    public class BaseStatus
    {
        public EStatusType Type { get; set; }
        /// <summary>
        /// The timestamp is read and written through UtcTimestampConverter.
        /// </summary>
        [JsonConverter(typeof(UtcTimestampConverter))]
        public DateTime DateTime_Utc { get; set; }
    }
}
