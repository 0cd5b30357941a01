/*
 * Filters products by their main configuration state. Value holds the enum's integer as text; that
 * integer is compared with ProductVM.MainConfigurationState and is also shown as the enum
 * description.
 */
using Allanor.WaveManager.Client.Components.FilterComponents;
using Allanor.WaveManager.Client.Components.ProductViewComponents.ViewModels;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;

namespace Allanor.WaveManager.Client.Components.ProductViewComponents.FilterTags
{
    public class ProductConfigurationStateFilterTag : FilterTag
    {
        public ProductConfigurationStateFilterTag(string value) : base("ProductConfigurationStateFilterTag", "ConfigurationState", "Configuration State", value)
        {
        }

        public override bool WhereRequest<T>(object product)
        {
            // The result is false for objects that are not ProductVM or when Value is not numeric.
            // For example, Value "2" matches a product whose state casts to 2.
            return (product is ProductVM && int.TryParse(Value, out int result) && result == (int)((ProductVM)product).MainConfigurationState);
        }

        public override string GetDescription()
        {
            if (int.TryParse(Value, out int result))
            {
                return ((EProductConfigurationState)result).GetDescription();
            }
            // A non-numeric Value gives an empty description.
            return string.Empty;
        }
    }
}
