/*
 * Holds the URL of a configuration file to download.
 */
namespace Allanor.WaveManager.MqttData.Actions
{
    public class ConfigurationFileDownloadRequestData : IActionRequestData
    {
        public string? URL { get; set; }
    }
}
