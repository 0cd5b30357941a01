/*
 * Defines filter tags for product state, role and unique id. The state and role tags hold an
 * enum's integer value as text, compare it against a ProductVM, and display the enum's description
 * instead of the raw number. The id tag keeps the base substring match on UniqueId.
 */
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;

namespace Allanor.WaveManager.Client.Components.ProductViewComponents.ViewModels
{
    public class ProductStateFilterTag : FilterTag
    {
        public ProductStateFilterTag(string value) : base("ProductStateFilterTag", nameof(ProductVM.State), value) { }

        /// <summary>
        /// Only a ProductVM whose tag Value parses as an integer can match; for example, Value "2"
        /// matches a product whose State casts to 2.
        /// </summary>
        public override bool WhereRequest<T>(object product)
        {
            if (product is not ProductVM productVM) return false;

            if (int.TryParse(Value, out int cmp))
            {
                return cmp == (int)productVM.State;
            }
            return false;
        }

        /// <summary>
        /// A Value that does not parse gives an empty description rather than the raw text.
        /// </summary>
        public override string GetDescription()
        {
            if (int.TryParse(Value, out int cmp))
            {
                return ((EProductState)cmp).GetDescription();
            }

            return string.Empty;
        }
          
    }

    public class ProductRoleFilterTag : FilterTag
    {
        public ProductRoleFilterTag(string value) : base("ProductRoleFilterTag", nameof(ProductVM.Role), value) { }

        /// <summary>
        /// A role matches when the product has at least one function of that role. Only ad hoc,
        /// access point, mesh and infra client are checked, so any other role value never matches.
        /// </summary>
        public override bool WhereRequest<T>(object product)
        {

            if (product is ProductVM productVM && int.TryParse(Value, out int cmp))
            {
                if (cmp == (int)ETypeRole.AdHoc && productVM.Role.AdhocFunctionsNumber > 0 ||
                    cmp == (int)ETypeRole.AccessPoint && productVM.Role.AccessPointFunctionsNumber > 0 ||
                    cmp == (int)ETypeRole.Mesh && productVM.Role.MeshFunctionsNumber > 0 ||
                    cmp == (int)ETypeRole.InfraClient && productVM.Role.InfraClientFunctionsNumber > 0)
                {
                    return true;
                }
            }
            return false;
        }


        public override string GetDescription()
        {
            if (int.TryParse(Value, out int cmp))
            {
                return ((ETypeRole)cmp).GetDescription();
            }

            return string.Empty;
        }
        
    }
    public class ProductIdFilterTag : FilterTag
    {
        public ProductIdFilterTag(string value) : base("ProductIdFilterTag", "UniqueId", value) { }
    }
}
