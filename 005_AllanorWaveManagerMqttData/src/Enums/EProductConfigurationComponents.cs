/*
 * Lists the product configuration sections, each tagged with a display Description and a request
 * name that GetProductConfigurationDataRequest reads back.
 */
using Allanor.WaveManager.MqttData.Attributes;
using Allanor.WaveManager.MqttData.ConfigurationDatas;
using System.ComponentModel;

namespace Allanor.WaveManager.MqttData.Enums
{
    /// <summary>
    /// Values are powers of two, so they can be OR-ed without overlap. There is no Flags attribute,
    /// though, so a combined value such as SystemConfiguration | WirelessConfigurations (9) prints
    /// as "9" and yields an empty request name.
    /// </summary>
    public enum EProductConfigurationComponents
    {
        [Description("None")]                   [ProductConfigurationDataRequest("None")]                   None                        = 0,
        /// <summary>
        /// The request names from SystemConfiguration through StatusServiceConfiguration are
        /// exactly the property names of ProductConfigurationData.
        /// </summary>
        [Description("System")]                 [ProductConfigurationDataRequest("SystemConfiguration")]    SystemConfiguration         = 1,
        [Description("Physical Interface")]     [ProductConfigurationDataRequest("PhysicalInterfaceConfigurations")]       PhysicalInterfaceConfigurations  = 2,
        [Description("Capability")]             [ProductConfigurationDataRequest("CapabilityConfiguration")] CapabilityConfiguration    = 4,
        [Description("Wireless")]               [ProductConfigurationDataRequest("WirelessConfigurations")] WirelessConfigurations      = 8,
        [Description("Network")]                [ProductConfigurationDataRequest("NetworkConfigurations")] NetworkConfigurations        = 16,
        [Description("Status Service")]         [ProductConfigurationDataRequest("StatusServiceConfiguration")] StatusServiceConfiguration     = 32,

        /// <summary>
        /// "AllConfigurations" and "None" match no ProductConfigurationData property.
        /// </summary>
        [Description("Global Configuration")]   [ProductConfigurationDataRequest("AllConfigurations")] AllConfigurations = 64,
    }
}
