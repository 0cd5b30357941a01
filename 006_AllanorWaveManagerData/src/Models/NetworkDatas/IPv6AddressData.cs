/*
 * One IPv6 address and its prefix length in bits.
 */
namespace Allanor.WaveManager.Data.Models.NetworkDatas
{
    public class IPv6AddressData
    {
        public string IPv6Address { get; set; }
        public int IPv6PrefixLength { get; set; }
    }
}
