/*
 * Treats two discovered products as equal when their Id values match, so hashed collections keep
 * one entry per Id.
 */
using Allanor.WaveManager.Data.Operational.DiscoveredProducts.Local;

namespace Allanor.WaveManager.Data.Operational.DiscoveredProducts;

public class DiscoveredProductComparer : IEqualityComparer<DiscoveredProduct>
{
    public bool Equals(DiscoveredProduct? x, DiscoveredProduct? y)
    {
        // A product is always equal to itself, and two nulls are equal to each other.
        if (ReferenceEquals(x, y)) return true;
        if (x is null || y is null) return false;

        return x.Id == y.Id;
    }


    public int GetHashCode(DiscoveredProduct? dp)
    {
        // A null product or a null Id both hash to 0.
        if (dp is null) return 0;

        return dp.Id?.GetHashCode() ?? 0;
    }
}
