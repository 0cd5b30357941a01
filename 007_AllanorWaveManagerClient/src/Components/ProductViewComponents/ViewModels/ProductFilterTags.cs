/*
 * Defines the basic filter tags for model, description and version. Each fixes its tag id and the
 * property it matches through the base class's case-insensitive substring test.
 */
namespace Allanor.WaveManager.Client.Components.ProductViewComponents.ViewModels
{
    public class ProductModelFilterTag : FilterTag
    {
        public ProductModelFilterTag(string value) : base("ProductModelFilterTag", "Model", value) { }
    }
    public class ProductDescriptionFilterTag : FilterTag
    {
        public ProductDescriptionFilterTag(string value) : base("ProductDescriptionFilterTag", "Description", value) { }
    }
    public class ProductVersionFilterTag : FilterTag
    {
        public ProductVersionFilterTag(string value) : base("ProductVersionFilterTag", "Version", value) { }
    }
}
