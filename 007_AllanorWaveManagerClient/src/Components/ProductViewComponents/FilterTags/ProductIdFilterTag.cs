/*
 * Product filter tag for the product id; it passes the ProductVM property name "UniqueId" and its
 * label to FilterTag, which handles the matching.
 */
using Allanor.WaveManager.Client.Components.FilterComponents;

namespace Allanor.WaveManager.Client.Components.ProductViewComponents.FilterTags
{
    public class ProductIdFilterTag : FilterTag
    {
        public ProductIdFilterTag(string value) : base("ProductIdFilterTag", "UniqueId", "Product Id", value)
        {
        }
    }
}
