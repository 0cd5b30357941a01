/*
 * Base for Blazor components that run one action on a chosen set of products. On initialization it
 * wraps each passed-in product in a ProductActionVM that starts selected, loads the client colour
 * settings, and then builds an EditContext over the view-model list. On submit, HandleActionSubmit
 * validates and checks that the selection is non-empty and entirely online. StartActionsAsync then
 * asks IsActionConfirmedAsync, marks the selected rows as in progress, and awaits the subclass's
 * SendActionRequests. Results come back through HandleActionResponses, which writes per-product
 * state text into the matching view models.
 */
using Allanor.WaveManager.Client.Components.ActionComponents.ViewModels;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.Enums;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Client.Components.ActionComponents
{
    public abstract class BaseActionComponent : WMComponentBase
    {
        /// <summary>
        /// Read only in OnInitializedAsync, which runs once, so later changes to this parameter do
        /// not rebuild _productActionVMs.
        /// </summary>
        [Parameter] public ProductDTO[] Products { get; set; }
        [Inject] protected IStringLocalizer<BaseActionComponent> _localize { get; set; }
        [Inject] protected IModalService _modalService { get; set; }
        [Inject] protected IToastService _toastService { get; set; }

        [Inject] protected ProductService _productService { get; set; }

        [Inject] protected ClientSettingService _clientSettingService { get; set; }
        protected List<ProductActionVM> _productActionVMs;

        /// <summary>
        /// Stays null until GetCurrentItemAsync returns; GetFrontColor returns an empty colour
        /// while it is null.
        /// </summary>
        private ClientSettingDTO _clientSettingDTO;

        protected Microsoft.AspNetCore.Components.Forms.EditContext? _editContext;

        protected bool _isInProgress;

        protected override async Task OnInitializedAsync()
        {
            _productActionVMs = Products.Select(p =>
            {
                return new ProductActionVM(p) { IsSelected = true };
            }).ToList();

            _clientSettingDTO = await _clientSettingService.GetCurrentItemAsync();
            // Assigned only after the settings await, so code that tests _editContext for null
            // sees it set only once both the settings and the view models are ready.
            _editContext = new Microsoft.AspNetCore.Components.Forms.EditContext(_productActionVMs);


        }

        protected virtual async Task HandleActionSubmit()
        {

            if (_editContext.Validate())
            {
                var selectedProducts = _productActionVMs.Where(p => p.IsSelected);

                if (selectedProducts.Any())
                {
                    // One selected product that is not Online blocks the whole action: three
                    // selected with one Unreachable shows this warning and sends nothing.
                    if (selectedProducts.Any(p => !(p.State == EProductState.Online)))
                    {
                        _toastService.ShowWarning(this._localize["Please select only online products"]);
                    }

                    else
                    {
                        await StartActionsAsync();

                    }
                }
                else
                {
                    _toastService.ShowWarning(this._localize["Please select at least one online product"]);

                }
            }


        }



        public virtual async Task StartActionsAsync()
        {
            // When the action is not confirmed, the row text and _isInProgress are left untouched.
            if (await IsActionConfirmedAsync() == true)
            {
                // On passe tous les StateDetails des produits Onlines à InProgress
                foreach (var productActionVM in _productActionVMs)
                {
                    if (productActionVM.IsSelected)
                    {
                        productActionVM.StateDetails = this._localize["In Progress"].Value;
                    }

                }

                // StateHasChanged runs before the await so the "In Progress" text and the flag
                // reach the UI while the requests are pending.
                _isInProgress =true;
             StateHasChanged();
        
                // On met à jour les produits Selectionés au niveau du serveur
                    await SendActionRequests();
                _isInProgress = false;
                StateHasChanged();



            }
        }

     
        /// <summary>
        /// Each concrete action sends its requests here; StartActionsAsync awaits it between
        /// setting and clearing _isInProgress.
        /// </summary>
        public abstract Task SendActionRequests();

        /// <summary>
        /// Hook for a confirmation step; the default confirms at once.
        /// </summary>
        public virtual async Task<bool> IsActionConfirmedAsync()
        {
            return true;
        }

         /// <summary>
         /// Returns the configured colour for Online, Unreachable or Waiting, and an empty string
         /// for any other state or before the settings have loaded.
         /// </summary>
         public string GetFrontColor(EProductState State)
        {
            if (_clientSettingDTO != null)
            {
                switch (State)
                {

                    case EProductState.Online: return _clientSettingDTO.OnlineColor;
                    case EProductState.Unreachable: return _clientSettingDTO.UnreachableColor;
                    case EProductState.Waiting: return _clientSettingDTO.WaitingForConnectionColor;
                    default: return "";
                }

            }
            return "";
        }

        protected void HandleActionResponses(Dictionary<string, string> productId2StateDetails)
        {

            System.Console.WriteLine($"HandleActionResponses {productId2StateDetails == null}");

            if (productId2StateDetails != null)
            {
                foreach (var productId2StateDetail in productId2StateDetails)
                {
                    // Keys that match no view model are skipped; rows whose id is absent from the
                    // dictionary keep their previous text, such as "In Progress".
                    var productActionVM = _productActionVMs.FirstOrDefault(p => p.ProductId == productId2StateDetail.Key);
                    if (productActionVM != null)
                    {
                        productActionVM.StateDetails = productId2StateDetail.Value;

                    }
                }


                StateHasChanged();
            }
            else
            {
                // A null dictionary counts as no server response, and no row text is changed.
                _toastService.ShowError(this._localize["No response from server"]);
            }



        }
    }
}
