/*
 * Gives IPv6AddressData value equality on address and prefix length, so separately built objects
 * with equal values match in hash-based collections.
 */
using Allanor.WaveManager.Data.Models.NetworkDatas;

namespace Allanor.WaveManager.Data.Models.Comparers;
public class IPv6AddressDataComparer : IEqualityComparer<IPv6AddressData>
{
    public bool Equals(IPv6AddressData x, IPv6AddressData y)
    {
        if (ReferenceEquals(x, y))
            return true;

        if (x is null || y is null)
            return false;

        return x.IPv6Address == y.IPv6Address
            && x.IPv6PrefixLength == y.IPv6PrefixLength;
    }

    public int GetHashCode(IPv6AddressData ipAddress)
    {
        if (ipAddress is null)
            return 0;

        // A null address adds 0 while the prefix length always adds its hash, so objects equal
        // under Equals always get equal hashes.
        return (ipAddress.IPv6Address is null ? 0 : ipAddress.IPv6Address.GetHashCode())
                + ipAddress.IPv6PrefixLength.GetHashCode();
    }

}
