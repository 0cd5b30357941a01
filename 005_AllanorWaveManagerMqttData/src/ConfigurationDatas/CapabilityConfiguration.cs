/*
 * Holds a country code and an optional list of wireless capabilities.
 */
namespace Allanor.WaveManager.MqttData.ConfigurationDatas
{
	public class CapabilityConfiguration
	{
		public string? CountryCode { get; set; }
		public List<WirelessCapability>? WirelessCapabilities { get; set; }
	}
}
