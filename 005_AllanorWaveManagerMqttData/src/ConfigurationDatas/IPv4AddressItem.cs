/*
 * One IPv4 address paired with its mask, both kept as strings.
 */
namespace Allanor.WaveManager.MqttData.ConfigurationDatas
{
    public class IPv4AddressItem
    {
        public string? IPv4Address { get; set; }
        public string? IPv4Mask { get; set; }
    }
}
