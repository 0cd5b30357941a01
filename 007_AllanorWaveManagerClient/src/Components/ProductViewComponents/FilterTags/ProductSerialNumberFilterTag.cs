/*
 * Product filter tag for serial number; it passes "SerialNumber", a ProductVM property name, and
 * its label to FilterTag, which handles the matching.
 */
using Allanor.WaveManager.Client.Components.FilterComponents;

namespace Allanor.WaveManager.Client.Components.ProductViewComponents.FilterTags
{
    public class ProductSerialNumberFilterTag : FilterTag
    {
        public ProductSerialNumberFilterTag(string value) : base("ProductSerialNumberFilterTag", "SerialNumber", "Serial Number", value)
        {
        }
    }
}
