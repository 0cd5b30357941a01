/*
 * Holds the MQTT topic strings for configuration state and data, status, compressed status, and
 * update and action commands.
 */
namespace Allanor.WaveManager.MqttData.Topics
{
    public static class MqttTopics
    {
        /// <summary>
        /// Each prefix ends in a slash so that a trailing segment can be appended directly, as in
        /// "status/" plus an id.
        /// </summary>
        public const string CONFIGURATION_STATE_TOPIC_PREFIX = "configuration/state/";
        public const string CONFIGURATION_DATA_TOPIC_PREFIX = "configuration/data/";

        public const string STATUS_TOPIC_PREFIX = "status/";
        /// <summary>
        /// This prefix does not begin with "status/", so a prefix match on STATUS_TOPIC_PREFIX
        /// never also picks up compressed topics.
        /// </summary>
        public const string COMPRESSED_STATUS_TOPIC_PREFIX = "compressed/status/";

        public const string COMMAND_UPDATE_TOPIC_PREFIX = "command/update/";
        public const string COMMAND_ACTION_TOPIC_PREFIX = "command/action/";

        /// <summary>
        /// This is a composite format string. For example, string.Format with "a" and "b" gives
        /// "a/b/request".
        /// </summary>
        public const string REQUEST_TOPIC_SUFFIX_FORMAT = "{0}/{1}/request";
    }
}
