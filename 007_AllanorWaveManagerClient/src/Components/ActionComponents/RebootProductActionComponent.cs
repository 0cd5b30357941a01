/*
 * Confirms a reboot with the user through a modal dialog, then sends one request covering the
 * selected products and hands each product's outcome, keyed by product id, to the inherited
 * response handler.
 */
using System.Linq;
using System.Threading.Tasks;
using Blazored.Modal;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Shared.DTO.Multiple;

namespace Allanor.WaveManager.Client.Components.ActionComponents;

public class RebootProductActionComponent : BaseParameterLessActionComponent
{
    public override async Task<bool> IsActionConfirmedAsync()
    {
        var comp = _modalService.Show<ConfirmationComponent>(
            Localize["Reboot"],
            new ModalParameters
            {
                { "Text", Localize["You will reboot the selected product(s). Would you like to continue ?"].Value }
            });
        var result = await comp.Result;
        // Only a returned, uncancelled result whose data reads "OKResult" counts as consent.
        return result != null && !result.Cancelled && result.Data?.ToString() == "OKResult";
    }


    public override async Task SendActionRequests()
    {
        var result = await _productService.RebootMultipleProductsAPI(new MultipleItemRequestDTO
        {
            ItemIds = _productActionVMs.Where(p=>p.IsSelected).Select(p=>p.ProductId).ToArray()
        });
        // A null response or result list passes null on; duplicate product ids make ToDictionary
        // throw.
        HandleActionResponses(result?.ActionResults?.ToDictionary(ar => ar.ProductId, ar => ar.IsDone ? "Success" : "Error : " + ar.ErrorMessage));
    }
}
