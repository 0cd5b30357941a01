/*
 * Lists the elements of one product and lets the user pick one, while also reacting to a network
 * picked elsewhere. Each parameter set fetches the elements again and wraps them in view models,
 * and the row colors come from two kinds of selection. A picked element and the interface names of
 * a picked network each clear the other, so only one kind of highlight is active at a time.
 */
using Allanor.WaveManager.Client.Components.ProductViewComponents.ViewModels;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.LicensedFeatureManagers;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Components.ProductViewComponents
{
    public partial class ProductElementsComponent :
        WMComponentBase, 
        IListener<ProductNetworkSelectedWebAssemblySignal>
    {
        #region Parameters
        /// <summary>
        /// The product containing the elements 
        /// </summary>
        [Parameter] public ProductVM ProductVM { get; set; }
        #endregion
        #region Services and Inject Properties
        [Inject] IStringLocalizer<ProductElementsComponent> _localize { get; set; }
        [Inject] SignalManager _signalManager { get; set; }
        [Inject] ElementService _elementService { get; set; }
        [Inject] ILicensedFeatureManager _licensedFeatureManager { get; set; }
        #endregion
        #region private properties
        string _lastSelectedProductId;
        List<ElementVM> _elementVMs;
        ElementVM? _selectedElement;
        /// <summary>
        /// Interface names sent with the last network signal, used to gray matching rows, or null
        /// when there is none.
        /// </summary>
        List<string>? _selectedNetworkAssociatedInterfaceNames;
        #endregion
        /// <summary>
        /// Initializes components when there is new parameters set.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            // On the first call the stored id is null, so any non-null product id counts as a
            // change; only a real change of product drops the picked element.
            if (_lastSelectedProductId != ProductVM.UniqueId)
            {
                _lastSelectedProductId=ProductVM.UniqueId;
                _selectedElement = null;
            }
            // This runs on every parameter set, even for the same product, so each parent render
            // fetches the list again.
            await RefreshElementsAsync();            
        }        
        #region Methods
        /// <summary>
        /// Refreshes the elements list
        /// </summary>
        async Task RefreshElementsAsync()
        {
            List<ElementDTO> data = (await _elementService.GetFilteredProductItemsAPI(ProductVM.UniqueId)).ToList();
            // Replaces the whole list, so earlier ElementVM instances are dropped; the picked
            // element is then matched by Id, not by reference.
            _elementVMs = data.Select(e => new ElementVM(e)).ToList();
        }
        /// <summary>
        /// Get the Background Color of the element row.
        /// </summary>
        /// <param name="elementVM">the element</param>
        string GetBackGroundColor(ElementVM elementVM)
        {
            // A picked element takes precedence: with element 5 picked, row 5 gets the highlight
            // and row 6 gets none, even if row 6's name is in the network list.
            if (this._selectedElement != null)
            {
                return this._selectedElement.Id != elementVM.Id ? "" : "#ADD8E6"; 
            }
            if (this._selectedNetworkAssociatedInterfaceNames != null)
            {
                // Rows match the network by exact, case-sensitive Name, not by Id.
                return this._selectedNetworkAssociatedInterfaceNames.Contains(elementVM.Name) ? "#C0C0C0" : "";
            }
            return "";
        }
        /// <summary>
        /// Invoked when the element is selected
        /// </summary>
        /// <param name="elementVM"></param>
        void OnElementSelected(ElementVM elementVM)
        {
            // Clearing the names keeps the network highlight from coming back once the picked
            // element is later reset.
            this._selectedNetworkAssociatedInterfaceNames=null;
            this._selectedElement = elementVM;
            this._signalManager.PublishWebAssemblySignal(new ProductElementSelectedWebAssemblySignal(elementVM.Id));
            StateHasChanged();
        }
        /// <summary>
        /// Invoked when the corresponding signal arrives
        /// </summary>
        /// <param name="signal">the corresponding signal</param>
        public void Handle(ProductNetworkSelectedWebAssemblySignal signal)
        {
            // A null signal is ignored and the current highlight stays.
            if (signal != null)
            {
                // A null names list leaves no row grayed.
                this._selectedNetworkAssociatedInterfaceNames = signal.AssociatedInterfaceNames;
                this._selectedElement = null;
                StateHasChanged();
            }
        }
        #endregion
    }
}
