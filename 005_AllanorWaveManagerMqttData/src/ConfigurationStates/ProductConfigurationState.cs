/*
 * Describes a product's identity (id, code, serial number, default IP address, protocol version)
 * and keeps one hash string per configuration area plus one for the configuration template. Each
 * area's stored state can then be compared on its own hash.
 */
namespace Allanor.WaveManager.MqttData.ConfigurationStates
{
    public class ProductConfigurationState
    {
        public string? ProductId { get; set; }
        public int Code { get; set; }
        public string? SerialNumber { get; set; }
        public string? DefaultIPAddress { get; set; }
        public string? GlobalConfigurationHash { get; set; }
        public string? SystemConfigurationHash { get; set; }
        public string? PhysicalInterfaceConfigurationsHash { get; set; }
        public string? CapabilityConfigurationHash { get; set; }
        public string? WirelessConfigurationsHash { get; set; }
        public string? NetworkConfigurationsHash { get; set; }
        public string? StatusServiceConfigurationHash { get; set; }
        public string? ProtocolVersion { get; set; }
        public string ConfigurationTemplateHash { get; set; }
    }
}
