/*
 * Exposes a ProductDTO's function counts per role (access point, ad hoc, mesh and infra client) as
 * read-only properties that read the wrapped DTO on each access.
 */
using Allanor.WaveManager.Shared.DTO.NetworkItems;

namespace Allanor.WaveManager.Client.Components.ProductViewComponents.ViewModels
{
    public class ProductRoleVM
    {
        ProductDTO _model { get; set; }

        public int AccessPointFunctionsNumber { get=>_model.AccessPointFunctionsNumber; }
        public int AdhocFunctionsNumber { get => _model.AdhocFunctionsNumber; }
        public int MeshFunctionsNumber{ get => _model.MeshFunctionsNumber; }
        public int InfraClientFunctionsNumber{ get => _model.InfraClientFunctionsNumber; }

        public ProductRoleVM(ProductDTO dto)
        {
            _model = dto;
        }
    }
}
