/*
 * Product filter tag for the default IP address; it passes the ProductVM property name "IPAddress"
 * and its label to FilterTag, which handles the matching.
 */
using Allanor.WaveManager.Client.Components.FilterComponents;

namespace Allanor.WaveManager.Client.Components.ProductViewComponents.FilterTags
{
    public class ProductIPAdressFilterTag : FilterTag
    {
        public ProductIPAdressFilterTag(string value) : base("ProductIPAdressFilterTag", "IPAddress", "Default IP Address", value)
        {
        }
    }
}
