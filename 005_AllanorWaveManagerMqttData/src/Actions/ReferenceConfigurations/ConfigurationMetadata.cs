/*
 * Describes a configuration file by hash, product code, firmware version and an optional list of
 * other compatible product codes.
 */
namespace Allanor.WaveManager.MqttData.Actions.ReferenceConfigurations
{
    public class ConfigurationMetadata
    {
        public string? Hash { get; set; }
        public int ProductCode { get; set; }
        public string? FirmwareVersion { get; set; }
        public List<int>? CompatibleProductCodes { get; set; }
    }
}
