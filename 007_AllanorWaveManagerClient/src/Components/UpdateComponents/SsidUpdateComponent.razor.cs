/*
 * Backs an SSID update form: on init it builds the view model and edit context, then fills the old
 * SSID from the first product that reports any SSIDs. Sending copies the form values and the
 * selected product IDs into one request, calls the SSID update service, and hands the reply to the
 * base component's response handler.
 */
namespace Allanor.WaveManager.Client.Components.UpdateComponents;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Allanor.WaveManager.Client.Components.UpdateComponents.ViewModels;
using Allanor.WaveManager.Shared.DTO.Updates;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Client.Services.HttpServices.UpdateServices;

public partial class SsidUpdateComponent : BaseUpdateComponent
{

    private SsidUpdateVM _ssidUpdateVM = null!;


    private List<string> _currentSsids = new();

    /// <summary>
    /// The function service.
    /// </summary>
    [Inject]
    private FunctionService _functionService { get; set; } = null!;


    /// <summary>
    /// The SSID update service.
    /// </summary>
    [Inject]
    private SsidUpdateService _ssidUpdateService { get; set; } = null!;

    protected override async Task OnInitializedAsync()
    {
        base.OnInitializedAsync();

        _ssidUpdateVM = new SsidUpdateVM(_localize);
        // The edit context wraps the view model, so it has to be created after it.
        _editContext = new EditContext(_ssidUpdateVM);
        
        // Products are checked in order: the first non-empty SSID list ends initialization, and a
        // product with none sets OldSsid to empty before the next one is tried.
        foreach (var productUpdateVM in _productUpdateVMs)
        {
            var resultSsids = await _functionService.GetProductSsidsAsync(productUpdateVM.ProductId);

            _currentSsids = resultSsids;
            
            if (_currentSsids != null && _currentSsids.Any())
            {
                _ssidUpdateVM.OldSsid = _currentSsids.First();
                return;
            }

            _ssidUpdateVM.OldSsid = string.Empty;
        }
    }


    public override async Task SendUpdateRequests()
    {
        // Only selected products are sent, and a null security key goes out as an empty string.
        UpdateSsidRequestDTO request = new()
        {
            CanModifySecurityKey = _ssidUpdateVM.CanModifySecurityKey,
            NewSsid = _ssidUpdateVM.NewSsid,
            OldSsid = _ssidUpdateVM.OldSsid,
            SecurityKey = _ssidUpdateVM.SecurityKey ?? "",
            ProductIds = _productUpdateVMs.Where(p => p.IsSelected).Select(pr => pr.ProductId).ToArray()
        };
        int result = 1;
        // Mode text "2" sets 2; text that isn't an integer leaves the request's own value
        // unchanged.
        if (Int32.TryParse(_ssidUpdateVM.SecurityKeyMode, out result))
        {
            request.SecurityKeyMode = result;
        }


        var call = await _ssidUpdateService.CreateSsidUpdatesAPI(request);

        HandleCreationResponses(call);

    }



}
