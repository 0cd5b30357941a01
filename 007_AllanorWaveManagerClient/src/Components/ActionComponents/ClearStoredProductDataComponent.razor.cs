/*
 * Clears stored data of chosen types for the selected products, limited to data before a chosen
 * cutoff time. OnInitialized builds the list of selectable data types, and HandleActionSubmit
 * checks the form and both selections before calling the inherited StartActionsAsync.
 * SendActionRequests asks for confirmation, sends one bulk request for all selected products and
 * turns the per-item results into messages for HandleActionResponses. The product list and its
 * selection flags come from the base component, while the type list and cutoff time live here.
 */
using Allanor.WaveManager.Client.Components.ActionComponents.ViewModels;
using Allanor.WaveManager.Shared.DTO.Actions;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.Tools;
using Blazored.Modal;
using Blazored.Modal.Services;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System.Linq.Expressions;
using Allanor.WaveManager.Client.Components.SharedComponents;

namespace Allanor.WaveManager.Client.Components.ActionComponents;

public partial class ClearStoredProductDataComponent : BaseActionComponent
{
    [Inject] IStringLocalizer<ClearStoredProductDataComponent> _localize { get; set; }
    [Inject] IJSRuntime JSRuntime { get; set; }


    /// <summary>
    /// Filled once in OnInitialized; the IsSelected flags are read at submit time, when the request
    /// is built and when sizes are totalled.
    /// </summary>
    private List<BigDataTypeVM> _bigDataTypeVMs = new List<BigDataTypeVM>();

    /// <summary>
    /// Local cutoff time, defaulting to the moment the component is created; it is converted to UTC
    /// before being sent.
    /// </summary>
    private DateTime _clearDateTime = DateTime.Now;


    protected override void OnInitialized()
    {
        // None and ALL are skipped, so only concrete types can be chosen; an enum holding None,
        // ALL and three other values would give three entries.
        foreach (EBigDataType eBigDataType in Enum.GetValues(typeof(EBigDataType)))
        { 
            switch(eBigDataType)
            {
                case EBigDataType.None:
                    break;
                case EBigDataType.ALL:
                    break;
                default:
                    _bigDataTypeVMs.Add(new BigDataTypeVM() { BigDataType = eBigDataType });
                    break;
            }
        }
    }


    #region Handle Action

    protected override async Task HandleActionSubmit()
    {
        if (_editContext.Validate())
        {
            // Products are checked before types, so at most one warning appears per submit.
            if (_productActionVMs.Where(p => p.IsSelected).Any())
            {
                if (_bigDataTypeVMs.Where(tVM => tVM.IsSelected).Any())
                {
                    await StartActionsAsync();
                }
                else
                {
                    _toastService.ShowWarning(_localize["Please select at least one stored data type"]);
                }
            }
            else
            {
                _toastService.ShowWarning(_localize["Please select at least one online product"]);
            }
        }
    }


    public async override Task SendActionRequests()
    {
        var modalParameters = new ModalParameters();
        modalParameters.Add(nameof(ConfirmationComponent.Text), _localize["You will clear the selected stored data for the selected product(s). Would you like to continue ?"].Value);
        var modalResult = await _modalService.Show<ConfirmationComponent>(_localize["Clear product storage"], modalParameters).Result;
        // A null result, a cancelled modal or any data other than the OKResult name all end
        // without sending anything.
        if (modalResult is not null)
        {
            if (modalResult.Cancelled == false)
            {
                if (modalResult.Data?.ToString() == nameof(ConfirmationComponent.ModalResult.OKResult))
                {
                    UpdateMultipleOperationResponseDTO? actionsResponsesDTO = await _productService.ClearMultipleBigDataAPI(new ClearMultipleBigDataRequestDTO()
                    {
                        ItemIds = _productActionVMs.Where(p => p.IsSelected).Select(p => p.ProductId).ToArray(),
                        PriorToDateTime_Utc = _clearDateTime.ToUniversalTime(),
                        BigDataTypes = _bigDataTypeVMs.Where(tVM => tVM.IsSelected).Select(tVM => tVM.BigDataType).ToList()
                    });
                    // A null response or result list passes null on; each item maps to "Success"
                    // or "Error : " plus its message, and duplicate ItemIds would make
                    // ToDictionary throw.
                    HandleActionResponses(actionsResponsesDTO?.UpdateOperationResponses?.Select(ar => { return new { ar.ItemId, Result = ar.IsUpdated ? "Success" : ("Error : " + ar.ErrorMessage) }; }).ToDictionary(a => a.ItemId, a => a.Result));
                }
            }
        }
    }

    private string GetFormattedBigDataTypeSize(EBigDataType bigDataType)
    {
        // Adds this type's byte size over the selected products before formatting, so with none
        // selected the total is 0.
        return SizeTools.GetFormatttedSize(_productActionVMs.Where(p => p.IsSelected).Select(p => p.StorageStatus.GetBigDataTypeSize_B(bigDataType)).Sum());
    }

    #endregion
}
