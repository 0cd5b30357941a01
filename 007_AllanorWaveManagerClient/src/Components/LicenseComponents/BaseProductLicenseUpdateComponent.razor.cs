/*
 * This abstract base drives the bulk license update form shared by concrete components.
 * Initialization wraps each passed ProductLicenseDTO in a preselected view model and builds one
 * update view model and its edit context, which the subclass renders. On submit it validates,
 * gathers the selected ids, warns if there are none, and asks for confirmation in a modal. Only an
 * "OKResult" answer sends the ids on: activation goes through the abstract method and deactivation
 * is done here. Both paths end in HandleProductLicenseUpdateResponse, which writes per-row results
 * and re-renders.
 */
using Allanor.WaveManager.Client.Components.LicenseComponents.ViewModels;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Licenses;
using Allanor.WaveManager.Shared.DTO.Multiple;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using Blazored.Modal;
using Blazored.Modal.Services;

namespace Allanor.WaveManager.Client.Components.LicenseComponents
{
    public abstract class BaseProductLicenseUpdateComponent : WMComponentBase
    {
        [Parameter] public ProductLicenseDTO[] ProductLicenses { get; set; }
        [Parameter] public bool IsForActivation { get; set; }

        [Inject] protected IStringLocalizer<BaseProductLicenseUpdateComponent> _localize { get; set; }
        [Inject] protected Blazored.Toast.Services.IToastService _toastService { get; set; }
        [Inject] protected ProductService _productService { get; set; }
        [Inject] protected IModalService _modalService { get; set; }

        protected List<ProductLicenseVM> _productLicenseVMs;
        protected ProductLicenseUpdateVM _productLicenseUpdateVM;
        protected EditContext _editContext;

        protected override async Task OnInitializedAsync()
        {
            // ProductLicenses must be set before initialization, because Select on a null array
            // throws. Every license starts selected. The list is built only here, so later changes
            // to the parameter don't rebuild the rows.
            _productLicenseVMs = ProductLicenses.Select(pl => new ProductLicenseVM(pl)
            {
                IsSelected = true
            }).ToList();

            _productLicenseUpdateVM = new ProductLicenseUpdateVM(_localize);
            _editContext = new EditContext(_productLicenseUpdateVM);
        }

        protected async Task HandleValidSubmit()
        {
            if (_editContext.Validate())
            {
                // The query is deferred. It runs when Any checks it and again when a request array
                // is built, reading IsSelected each time.
                var selectedProductLicenseIds = _productLicenseVMs.Where(pl => pl.IsSelected).Select(pl => pl.ProductId);

                if (!selectedProductLicenseIds.Any())
                {
                    _toastService.ShowWarning(_localize["Please select at least one product"]);
                    return;
                }

                ModalParameters parameters = new ModalParameters();
                // The localization keys are the full interpolated sentences, so each mode needs
                // its own resource entry.
                parameters.Add("Text", _localize[$"Are you sure you want to {(IsForActivation ? "update" : "deactivate")} the licenses for the selected products?"].Value);
                var result = await _modalService.Show<ConfirmationComponent>(_localize[$"{(IsForActivation ? "Update" : "Deactivate")} product licenses"], parameters).Result;
                // A null or cancelled result does nothing, and any Data other than "OKResult" also
                // falls through without sending.
                if (result is not null && !result.Cancelled)
                {
                    switch (result.Data?.ToString())
                    {
                        case "OKResult":
                            if (IsForActivation)
                            {
                                await ActivateSelectedProductLicensesAsync(selectedProductLicenseIds);
                            }
                            else
                            {
                                await DeactivateSelectedProductLicensesAsync(selectedProductLicenseIds);
                            }
                            break;

                        default:
                            break;
                    }
                }
            }
        }

        protected async Task DeactivateSelectedProductLicensesAsync(IEnumerable<string> selectedProductLicenseIds)
        {
            var requestDTO = new MultipleItemRequestDTO()
            {
                ItemIds = selectedProductLicenseIds.ToArray()
            };

            var response = await _productService.DeactivateMultipleProductLicensesAPI(requestDTO);
            HandleProductLicenseUpdateResponse(response);
        }

        protected abstract Task ActivateSelectedProductLicensesAsync(IEnumerable<string> selectedProductLicenseIds);

        protected void HandleProductLicenseUpdateResponse(UpdateMultipleOperationResponseDTO response)
        {
            UpdateOperationResponseDTO updateResponse;
            ProductLicenseVM productLicenseVM;

            // Responses are matched to rows by ProductId. An id with no row is ignored, and when
            // ids repeat only the first matching row gets the text.
            for (int i = 0; i < response.UpdateOperationResponses.Length; i++)
            {
                updateResponse = response.UpdateOperationResponses[i];
                productLicenseVM = _productLicenseVMs.FirstOrDefault(pl => pl.ProductId == updateResponse.ItemId);
                if (productLicenseVM is not null)
                {
                    productLicenseVM.Result = updateResponse.IsUpdated ? "Success" : "Error : " + updateResponse.ErrorMessage;
                }
            }
            // This call requests a re-render so the new Result texts appear in the table.
            StateHasChanged();
        }

        public abstract Type GetProductLicenseUpdateComponentType();
    }
}
