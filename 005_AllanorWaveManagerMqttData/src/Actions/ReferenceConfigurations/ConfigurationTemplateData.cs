/*
 * Extends configuration file data with a customizable ProductConfigurationData section.
 */
using Allanor.WaveManager.MqttData.Attributes;
using Allanor.WaveManager.MqttData.ConfigurationDatas;
using Allanor.WaveManager.MqttData.Enums;

namespace Allanor.WaveManager.MqttData.Actions.ReferenceConfigurations
{
    public class ConfigurationTemplateData : ConfigurationFileData
    {
        public ProductConfigurationData?    CustomizableData { get; set; }
        /// <summary>
        /// The new keyword hides the base Metadata rather than overriding it, so there are two
        /// separate properties. A value set through a ConfigurationFileData reference is not seen
        /// through this one, and the reverse is also true.
        /// </summary>
        public new ConfigurationMetadata?   Metadata { get; set; }
    }
}
