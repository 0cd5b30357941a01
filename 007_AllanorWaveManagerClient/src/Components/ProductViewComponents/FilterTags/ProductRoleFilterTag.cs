/*
 * Filters products by wireless role. Unlike an equality check, a product matches when it has at
 * least one interface in the chosen role, so one product can match several role tags.
 */
using Allanor.WaveManager.Client.Components.FilterComponents;
using Allanor.WaveManager.Client.Components.ProductViewComponents.ViewModels;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;

namespace Allanor.WaveManager.Client.Components.ProductViewComponents.FilterTags
{
    public class ProductRoleFilterTag : FilterTag
    {
        public ProductRoleFilterTag(string value) : base("ProductRoleFilterTag", "Role", "Wireless Role", value)
        {
        }

        public override bool WhereRequest<T>(object product)
        {
            // Objects that are not ProductVM, and non-numeric values, always give false.
            if(product is ProductVM productVM)
            {
                if(int.TryParse(Value, out int result))
                {
                    // Only AccessPoint, Mesh and Client are tested. For example, a product with 0
                    // access point and 2 mesh interfaces matches a Mesh tag but not an AccessPoint
                    // tag. Any other role value, such as WdsMaster, never matches.
                    return  (result == (int)EWirelessRole.AccessPoint && productVM.Role.AccessPointWirelessInterfacesNumber > 0)
                        || (result == (int)EWirelessRole.Mesh && productVM.Role.MeshWirelessInterfacesNumber > 0)
                        || (result == (int)EWirelessRole.Client && productVM.Role.ClientWirelessInterfacesNumber > 0);
                }
                return false;
            }
            return false;
        }

        public override string GetDescription()
        {
            if (int.TryParse(Value, out int result))
            {
                return ((EWirelessRole)result).GetDescription();
            }
            // A non-numeric Value gives an empty description.
            return string.Empty;
        }
    }
}
