/*
 * Shows the GNSS details of one product from a local view model copy. The copy is set from the
 * parameter and replaced with freshly fetched data whenever a product status update signal
 * arrives.
 */
using Allanor.WaveManager.Client.Components.ProductViewComponents.ViewModels;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.LicensedFeatureManagers;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Components.ProductViewComponents
{
    public partial class ProductGnssDetailsComponent : WMComponentBase, IListener<ProductStatusUpdatedWebAssemblySignal>
    {
        #region Parameters
        /// <summary>
        /// The product to display the details
        /// </summary>
        [Parameter] public ProductVM ProductVM { get; set; }
        #endregion
        #region Private Attributes
        ProductVM _productVM;
        #endregion
        #region Service and inject properties
        [Inject] IStringLocalizer<ProductGnssDetailsComponent> _localize { get; set; }
        [Inject] ILicensedFeatureManager _licensedFeatureManager { get; set; }
        [Inject] ProductService _productService { get; set; }
        #endregion
        /// <summary>
        /// Initializes components when there is new parameters set.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            // Every parameter set overwrites the copy, discarding any copy rebuilt by Handle.
            _productVM = ProductVM;            
        }

        public async void Handle(ProductStatusUpdatedWebAssemblySignal obj)
        {            
            // The signal's content is not read: any status update fetches again, filtered by the
            // parameter product's id, and keeps the first match or null.
            ProductDTO? productsDTO = (await _productService.GetFilteredItemsAsync(p => p.Id == ProductVM.UniqueId)).FirstOrDefault();
            // With no match the previous copy stays shown.
            if (productsDTO != null)
            {
                // Client settings come from the parameter view model, not from the fetched data.
                _productVM = new ProductVM(productsDTO, ProductVM.GetClientSettingDTO());
                StateHasChanged();
            }
        }
    }
}
