/*
 * Lets the user pick a reference configuration and schedule it as an update on the selected
 * products. On load it fetches the configurations whose product code matches any listed product.
 * It then narrows them to the chosen type and applies the first one, copying its id, firmware
 * version and compatible codes and models into the view model. Template configurations also fetch
 * their customizable data. IsUpdateCompatibleAsync gates sending on product code and firmware
 * version. SendUpdateRequests then builds either one file request or one template request with
 * per-product customization, and passes the response to HandleCreationResponses.
 */
using BlazorDownloadFile;
using Blazored.Modal;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using Allanor.WaveManager.Client.Components.SharedProductDataComponents.ViewModels;
using Allanor.WaveManager.Client.Components.UpdateComponents.ViewModels;
using Allanor.WaveManager.Client.Services;
using Allanor.WaveManager.Client.Services.HttpServices;
using Allanor.WaveManager.Client.Services.HttpServices.ReferenceConfigurationServices;
using Allanor.WaveManager.Client.Services.HttpServices.UpdateServices;
using Allanor.WaveManager.Client.Tools;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.ReferenceConfigurations;
using Allanor.WaveManager.Shared.DTO.Updates;
using Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Tools;

namespace Allanor.WaveManager.Client.Components.UpdateComponents;

public partial class ReferenceConfigurationUpdateComponent : BaseSortableUpdateComponent
{
    private ReferenceConfigurationUpdateVM _referenceConfigurationUpdateVM;
    /// <summary>
    /// Every configuration matching a listed product's code, loaded once in OnInitializedAsync; the
    /// type filter is always applied to this list, never re-fetched.
    /// </summary>
    private List<ReferenceConfigurationDTO> _compatibleReferenceConfigurations;
    /// <summary>
    /// Subset of the compatible list with the current type, rebuilt on each type change; dropdown
    /// selections are looked up here, so an id outside this subset resolves to null.
    /// </summary>
    private List<ReferenceConfigurationDTO> _compatibleTypedReferenceConfigurations;

    [Inject]
    private IJSRuntime JSRuntime { get; set; }
    [Inject]
    private ReferenceConfigurationService _referenceConfigurationService { get; set; }
    [Inject]
    private ReferenceConfigurationUpdateService _referenceConfigurationUpdateService { get; set; }

    /// <summary>
    /// True only while a template's customizable data is being fetched, so the markup can show
    /// progress.
    /// </summary>
    private bool _isCustomizationDataFetchingInProgress = false;

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();

        // Codes come from every listed product, not just the selected ones, so the choices stay
        // the same when the selection changes.
        var selectedProductCodes = _productUpdateVMs.Select(p => p.ProductCode).Distinct().ToList();

        // A null service result becomes an empty list so the later Where and FirstOrDefault calls
        // work on no data.
        _compatibleReferenceConfigurations = (await _referenceConfigurationService.GetFilteredItemsAsync(rc => selectedProductCodes.Contains(rc.ProductCode)))?.ToList() ?? [];

        _referenceConfigurationUpdateVM = new ReferenceConfigurationUpdateVM(_localize);

        // Runs after the list is loaded and before the EditContext exists, so the form starts with
        // the default type's first configuration already applied.
        await ApplyReferenceConfigurationTypeAsync(_referenceConfigurationUpdateVM.Data.ReferenceConfigurationType);

        _editContext = new EditContext(_referenceConfigurationUpdateVM);
    }

    private async Task OnReferenceConfigurationTypeChanged(ChangeEventArgs e)
    {
        // Values that don't parse to the enum are ignored, keeping the current type and
        // configuration.
        if (!Enum.TryParse<EReferenceConfigurationType>(e.Value?.ToString(), out var type))
            return;

        _referenceConfigurationUpdateVM.Data.ReferenceConfigurationType = type;

        await ApplyReferenceConfigurationTypeAsync(type);
    }

    private async Task OnReferenceConfigurationChanged(ChangeEventArgs e)
    {
        // A non-numeric value is ignored; an unknown id gives a null rc, which clears the applied
        // fields below.
        if (!int.TryParse(e.Value?.ToString(), out var referenceConfigurationId))
            return;

        var rc = _compatibleTypedReferenceConfigurations.FirstOrDefault(rc => rc.Id == referenceConfigurationId);

        await ApplyReferenceConfigurationAsync(rc);
    }

    private async Task ApplyReferenceConfigurationAsync(ReferenceConfigurationDTO rc)
    {
        // With a null rc, for example when no configuration of the chosen type exists, all four
        // fields become null.
        _referenceConfigurationUpdateVM.Data.ReferenceConfigurationId = rc?.Id;
        _referenceConfigurationUpdateVM.Data.FirmwareVersion = rc?.FirmwareVersion;
        _referenceConfigurationUpdateVM.Data.CompatibleCodes = rc?.CompatibleProductCodes;
        _referenceConfigurationUpdateVM.Data.CompatibleModels = rc?.CompatibleProductModels;

        // Only template configurations carry customizable data; every other case clears it so data
        // from a previously chosen template is not sent.
        if (rc?.Type == EReferenceConfigurationType.ConfigurationTemplate)
            await ApplyReferenceConfigurationTemplateAsync(rc.Id);
        else
            _referenceConfigurationUpdateVM.Data.CustomizableData = null;
    }

    private async Task ApplyReferenceConfigurationTypeAsync(EReferenceConfigurationType type)
    {
        // Example: with three compatible configurations of which two are ConfigurationFile,
        // choosing that type keeps those two and applies the first of them.
        _compatibleTypedReferenceConfigurations = _compatibleReferenceConfigurations.Where(rc => rc.Type == type).ToList();
        var rc = _compatibleTypedReferenceConfigurations.FirstOrDefault();

        await ApplyReferenceConfigurationAsync(rc);
    }

    private async Task ApplyReferenceConfigurationTemplateAsync(int rctId)
    {
        // The flag is set and a render forced before the await, so the loading state is visible
        // during the request; both are repeated afterwards to hide it.
        _isCustomizationDataFetchingInProgress = true;
        StateHasChanged();

        var rct = await _referenceConfigurationService.GetReferenceConfigurationTemplateAPI(rctId);
        if (rct?.CustomizableData != null)
        {
            _referenceConfigurationUpdateVM.Data.CustomizableData = CustomizableProductDataVM.MapCustomizableProductData(rct.CustomizableData, true, false, SharedProductDataComponents.Enums.ECustomizationMethod.Manual, null);
        }

        _isCustomizationDataFetchingInProgress = false;
        StateHasChanged();
    }

    public override async Task<bool> IsUpdateCompatibleAsync()
    {
        var selectedProducts = _productUpdateVMs.Where(p => p.IsSelected).ToList();

        var referenceConfigurationData = _referenceConfigurationUpdateVM.Data;

        // Products are matched by code against the applied configuration; the warning lists their
        // ProductIds and the compatible models, and the firmware check is only reached when none
        // fail.
        var incompatibleProducts = selectedProducts.Where(p => !referenceConfigurationData.CompatibleCodes.Contains(p.ProductCode)).Select(p => p.ProductId);
        if (incompatibleProducts.Any())
        {
            _toastService.ShowWarning(_localize[$"Some selected products are not compatible. Compatible models : {string.Join(", ", referenceConfigurationData.CompatibleModels)}. Affected products: {string.Join(", ", incompatibleProducts)}"]);
            return false;
        }

        // A negative comparison means the product's firmware is older than the configuration's
        // minimum version.
        var belowProducts = selectedProducts.Where(p => FirmwareVersionTools.CompareVersions(p.FirmwareVersion, referenceConfigurationData.FirmwareVersion) < 0).Select(p => p.ProductId);
        if (belowProducts.Any())
        {
            var parameters = new ModalParameters()
            {
                { "Text", Localize[$"Some selected products have outdated firmware. Minimum required version is {referenceConfigurationData.FirmwareVersion}. Some features may not be supported by the product's firmware version. Do you want to continue?"].Value }
            };
            var modalResult = await _modalService.Show<Components.SharedComponents.ConfirmationComponent>(_localize["Firmware compatibility"], parameters).Result;
            // Continues only when the confirmation is not cancelled and returns "OKResult";
            // closing the dialog any other way yields false.
            return modalResult != null && !modalResult.Cancelled && modalResult.Data?.ToString() == "OKResult";
        }

        return true;
    }

    public override async Task SendUpdateRequests()
    {
        // Only the two handled types send anything; any other value sends no request.
        switch (_referenceConfigurationUpdateVM.Data.ReferenceConfigurationType)
        {
            case EReferenceConfigurationType.ConfigurationFile:
                await SendReferenceConfigurationFileUpdateRequests();
                break;
            case EReferenceConfigurationType.ConfigurationTemplate:
                await SendReferenceConfigurationTemplateUpdateRequests();
                break;
        }
    }

    private async Task SendReferenceConfigurationFileUpdateRequests()
    {
        // One request covers all selected products; a local predicted time is converted to UTC and
        // stays null when none is set.
        var configurationFileUpdateRequest = new SharedConfigurationFileUpdateRequestDTO()
        {
            ProductIds = _productUpdateVMs.Where(p => p.IsSelected).Select(pr => pr.ProductId).ToArray(),
            PredictedDateTime_Utc = _referenceConfigurationUpdateVM.PredictedDateTime?.ToUniversalTime(),
            Data = _referenceConfigurationUpdateVM.Data.GetConfigurationFileUpdateRequestDTO()
        };

        var response = await _referenceConfigurationUpdateService.CreateReferenceConfigurationFileUpdatesAPI(configurationFileUpdateRequest);
        HandleCreationResponses(response);
    }

    private async Task SendReferenceConfigurationTemplateUpdateRequests()
    {
        var products = _productUpdateVMs.Where(p => p.IsSelected).ToList();

        // With nothing selected, no request is sent and HandleCreationResponses is not called.
        if (products.Count == 0)
            return;

        // Build per-product customization data keyed by ProductId
        var productId2CustomizationDatas = new Dictionary<string, CustomizationUpdateRequestDTO>();

        for (int i = 0; i < products.Count; ++i)
        {
            var pr = products[i];
            // The product's position in the selection order is passed along with its serial number
            // when building its customization data.
            var customizationUpdateRequest = _referenceConfigurationUpdateVM.Data.GetConfigurationTemplateUpdateRequestDTO(pr.SerialNumber, i);
            if (customizationUpdateRequest == null)
            {
                // Products without customization data get a status message and are left out of the
                // request.
                pr.StateDetails = _localize["No customization data specified"];
                continue;
            }
            // Indexer assignment means a repeated ProductId replaces the earlier entry instead of
            // throwing.
            productId2CustomizationDatas[pr.ProductId] = customizationUpdateRequest;
        }

        // If every product was left out, nothing is sent.
        if (productId2CustomizationDatas.Count == 0)
            return;

        var configurationTemplateUpdateRequest = new MultipleConfigurationTemplateUpdateRequestDTO()
        {
            ReferenceConfigurationId = _referenceConfigurationUpdateVM.Data.ReferenceConfigurationId!.Value,
            ProductId2CustomizationDatas = productId2CustomizationDatas,
            PredictedDateTime_Utc = _referenceConfigurationUpdateVM.PredictedDateTime?.ToUniversalTime()
        };

        var response = await _referenceConfigurationUpdateService.CreateReferenceConfigurationTemplateUpdatesAPI(configurationTemplateUpdateRequest);
        HandleCreationResponses(response);
    }
}
