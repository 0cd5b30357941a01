/*
 * Gathers all configuration sections of one product under its id. The component names on
 * EProductConfigurationComponents match these property names.
 */
namespace Allanor.WaveManager.MqttData.ConfigurationDatas
{
    public class ProductConfigurationData
    {
        public string?                              ProductId               { get; set; }
        public SystemConfiguration?                 SystemConfiguration     { get; set; }
        /// <summary>
        /// The three list properties are declared non-nullable but have no initializer, so they
        /// stay null until assigned.
        /// </summary>
        public List<PhysicalInterfaceConfiguration> PhysicalInterfaceConfigurations { get; set; }
        public CapabilityConfiguration?             CapabilityConfiguration { get; set; }
        public List<NetworkConfiguration>           NetworkConfigurations   { get; set; }
        public List<WirelessConfiguration>          WirelessConfigurations  { get; set; }
        public StatusServiceConfiguration?          StatusServiceConfiguration { get; set; }         
    }
}
