namespace Allanor.WaveManager.MqttData.ConfigurationDatas
{
    /// <summary>
    /// Definition of a capability for a wireless interface
    /// </summary>
    public class WirelessCapability
    {
        /// <summary>
        /// Physical interface name linked to the wireless
        /// </summary>
        public string?                  PhysicalInterfaceName { get; set; }
        /// <summary>
        /// List of supported bands
        /// </summary>
        public List<SupportedBand>?     SupportedBands { get; set; }

    }
}
