/*
 * One IPv6 address with a nullable integer prefix length instead of a mask.
 */
namespace Allanor.WaveManager.MqttData.ConfigurationDatas
{
    public class IPv6AddressItem
    {
        public string? IPv6Address { get; set; }
        public int? IPv6PrefixLength { get; set; }
    }
}
