/*
 * Validates the configuration of the selected products. A submit starts the actions only when the
 * form is valid, and the request carries the ids of the products that are selected.
 */
using Blazored.Modal;
using Microsoft.JSInterop;
using Allanor.WaveManager.Shared.DTO.Multiple;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Microsoft.Extensions.Localization;
using Allanor.WaveManager.Client.Components.ActionComponents.ViewModels;
using Microsoft.AspNetCore.Components.Forms;

namespace Allanor.WaveManager.Client.Components.ActionComponents;

public partial class ValidateConfigurationActionComponent
{
    protected override async Task HandleActionSubmit()
    {
        // With an invalid form StartActionsAsync is skipped, so no request is sent.
        if (_editContext.Validate())
            await StartActionsAsync();
    }

    public override async Task SendActionRequests()
    {
        var multipleProductUpdateResponseDTO = await _productService.ValidateMultipleProductsAPI(
            new MultipleItemRequestDTO
        {
            ItemIds = _productActionVMs
                        .Where(p => p.IsSelected)
                        .Select(p => p.ProductId)
                        .ToArray()
        });

        // Each ItemId maps to "Success" or to "Error : " followed by its message. A null response
        // or a null list passes null, and a repeated ItemId makes ToDictionary throw.
        HandleActionResponses(multipleProductUpdateResponseDTO?.UpdateOperationResponses?.ToDictionary(ar => ar.ItemId,
                                                                                                       ar => ar.IsUpdated
                                                                                                                ? "Success"
                                                                                                                : "Error : " + ar.ErrorMessage));
    }
}
