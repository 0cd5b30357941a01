/*
 * Holds the base configuration URL for a template download.
 */
namespace Allanor.WaveManager.MqttData.Actions
{
    public class ConfigurationTemplateDownloadRequestData : IActionRequestData
    {
        public string? BaseConfigurationURL { get; set; }
    }
}
