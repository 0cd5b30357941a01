/*
 * One IPv4 address and its mask, both stored as strings.
 */
namespace Allanor.WaveManager.Data.Models.NetworkDatas
{
    public class IPv4AddressData
    {
        public string IPv4Address { get; set; }
        public string IPv4Mask { get; set; }
    }
}
