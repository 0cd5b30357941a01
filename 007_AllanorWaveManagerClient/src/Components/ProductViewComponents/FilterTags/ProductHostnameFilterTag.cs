/*
 * Product filter tag for hostname; it passes "Hostname", a ProductVM property name, and its label
 * to FilterTag, which handles the matching.
 */
using Allanor.WaveManager.Client.Components.FilterComponents;

namespace Allanor.WaveManager.Client.Components.ProductViewComponents.FilterTags
{
    public class ProductHostnameFilterTag : FilterTag
    {
        public ProductHostnameFilterTag(string value) : base("ProductHostnameFilterTag", "Hostname", "Hostname", value)
        {
        }
    }
}
