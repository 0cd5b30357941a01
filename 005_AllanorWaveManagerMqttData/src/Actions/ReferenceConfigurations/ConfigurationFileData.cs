/*
 * Wraps the metadata block of a configuration file.
 */
namespace Allanor.WaveManager.MqttData.Actions.ReferenceConfigurations
{
    public class ConfigurationFileData
    {
        public ConfigurationMetadata? Metadata { get; set; }
    }
}
