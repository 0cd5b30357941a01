/*
 * Payload of a configuration file update request, carrying only a URL string.
 */
namespace Allanor.WaveManager.MqttData.Updates
{
    public class ConfigurationFileUpdateRequestData
    {
        #region Properties

        public string? URL { get; set; }
        #endregion
    }
}
