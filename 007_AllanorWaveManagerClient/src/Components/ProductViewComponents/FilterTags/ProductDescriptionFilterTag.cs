/*
 * Product filter tag for description; it passes "Description", a ProductVM property name, and its
 * label to FilterTag, which handles the matching.
 */
using Allanor.WaveManager.Client.Components.FilterComponents;

namespace Allanor.WaveManager.Client.Components.ProductViewComponents.FilterTags
{
    public class ProductDescriptionFilterTag : FilterTag
    {
        public ProductDescriptionFilterTag(string value) : base("ProductDescriptionFilterTag", "Description", "Description", value)
        {
        }
    }
}
