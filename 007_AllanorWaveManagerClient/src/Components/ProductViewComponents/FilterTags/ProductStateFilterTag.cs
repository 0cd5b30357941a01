/*
 * Filters products by current product state. Value holds the EProductState integer as text,
 * compared with ProductVM.State and described through the enum's description.
 */
using Allanor.WaveManager.Client.Components.FilterComponents;
using Allanor.WaveManager.Client.Components.ProductViewComponents.ViewModels;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;

namespace Allanor.WaveManager.Client.Components.ProductViewComponents.FilterTags
{
    public class ProductStateFilterTag : FilterTag
    {
        public ProductStateFilterTag(string value) : base("ProductStateFilterTag", "State", "State", value)
        {
        }
        public override bool WhereRequest<T>(object product)
        {
            // The result is false for objects that are not ProductVM or for non-numeric text.
            // Otherwise the parsed integer must equal the state's integer value.
            return (product is ProductVM && int.TryParse(Value, out int result) && result == (int)((ProductVM)product).State);
        }

        public override string GetDescription()
        {
            if (int.TryParse(Value, out int result))
            {
                return ((EProductState)result).GetDescription();
            }
            // A non-numeric Value gives an empty description.
            return string.Empty;
        }

    }

}
