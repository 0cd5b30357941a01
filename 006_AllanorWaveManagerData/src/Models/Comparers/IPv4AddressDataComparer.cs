/*
 * Gives IPv4AddressData value equality on address and mask, so hash sets and dictionaries treat
 * separately built objects with equal values as one entry.
 */
using Allanor.WaveManager.Data.Models.NetworkDatas;

namespace Allanor.WaveManager.Data.Models.Comparers;
public class IPv4AddressDataComparer : IEqualityComparer<IPv4AddressData>
{
    public bool Equals(IPv4AddressData x, IPv4AddressData y)
    {
        if (ReferenceEquals(x, y))
            return true;

        if (x is null || y is null)
            return false;

        return x.IPv4Address == y.IPv4Address
            && x.IPv4Mask == y.IPv4Mask;
    }

    public int GetHashCode(IPv4AddressData ipAddress)
    {
        if (ipAddress is null)
            return 0;

        // A null field adds 0, so an object with both fields null hashes like a null object;
        // Equals still tells them apart.
        return (ipAddress.IPv4Address is null ? 0 : ipAddress.IPv4Address.GetHashCode())
                + (ipAddress.IPv4Mask is null ? 0 : ipAddress.IPv4Mask.GetHashCode());
    }

}
