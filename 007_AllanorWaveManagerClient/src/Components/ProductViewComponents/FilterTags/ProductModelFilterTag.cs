using Allanor.WaveManager.Client.Components.FilterComponents;

namespace Allanor.WaveManager.Client.Components.ProductViewComponents.FilterTags
{
    /// <summary>
    /// Matches on the Model property through the base FilterTag.
    /// </summary>
    public class ProductModelFilterTag : FilterTag
    {
        public ProductModelFilterTag(string value) : base("ProductModelFilterTag", "Model", "Model", value)
        {
        }
    }
}
