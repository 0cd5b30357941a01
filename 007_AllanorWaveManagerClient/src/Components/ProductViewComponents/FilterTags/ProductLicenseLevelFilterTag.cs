/*
 * Filters products by license level. Value holds the ELicenseLevel integer as text; it is matched
 * against ProductVM.LicenseLevel and described through the enum's description.
 */
using Allanor.WaveManager.Client.Components.FilterComponents;
using Allanor.WaveManager.Client.Components.ProductViewComponents.ViewModels;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;

namespace Allanor.WaveManager.Client.Components.ProductViewComponents.FilterTags
{
    public class ProductLicenseLevelFilterTag : FilterTag
    {
        public ProductLicenseLevelFilterTag(string value) : base("ProductLicenseLevelFilterTag", "LicenseLevel", "License Level", value)
        {
        }
        public override bool WhereRequest<T>(object product)
        {
            // The result is false for objects that are not ProductVM or for non-numeric text.
            // Otherwise it is an exact integer match, so Value "1" matches only level 1.
            return (product is ProductVM && int.TryParse(Value, out int result) && result == (int)((ProductVM)product).LicenseLevel);
        }

        public override string GetDescription()
        {
            if (int.TryParse(Value, out int result))
            {
                return ((ELicenseLevel)result).GetDescription();
            }
            // A non-numeric Value gives an empty description.
            return string.Empty;
        }
    }
}
