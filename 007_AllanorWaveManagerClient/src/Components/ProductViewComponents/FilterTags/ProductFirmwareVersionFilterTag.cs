/*
 * Product filter tag for firmware version; it passes "Version", a ProductVM property name, and its
 * label to FilterTag, which handles the matching.
 */
using Allanor.WaveManager.Client.Components.FilterComponents;

namespace Allanor.WaveManager.Client.Components.ProductViewComponents.FilterTags
{
    public class ProductFirmwareVersionFilterTag : FilterTag
    {
        public ProductFirmwareVersionFilterTag(string value) : base("ProductFirmwareVersionFilterTag", "Version", "Firmware Version", value)
        {
        }
    }
}
