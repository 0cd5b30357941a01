
/*
 * Compares product items of any type T only by FormattedId and ignores every other member, so
 * collections can deduplicate items sharing one identifier.
 */
namespace Allanor.WaveManager.Data.Models.Comparers
{
    public class ProductItemComparer<T> : IEqualityComparer<T> where T : IProductItem<T>
    {
        public bool Equals(T x, T y)
        {
            if (ReferenceEquals(x, y))
                return true;

            if (x is null || y is null)
                return false;

            return x.FormattedId == y.FormattedId;
        }

        public int GetHashCode(T item)
        {
            if (item is null)
                return 0;

            // A null FormattedId falls through to 0, the same as a null item, so all items without
            // an id share one bucket.
            if (item.FormattedId is not null)
                return item.FormattedId.GetHashCode();
            
            return 0;
        }
    }
}
