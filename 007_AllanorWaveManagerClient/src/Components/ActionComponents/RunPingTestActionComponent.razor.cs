/*
 * Runs a ping test from the selected source product to the entered target IP address through the
 * product service, then hands the result to HandleNetworkTestResult; the other overrides give
 * localized labels, an export name and an empty advanced-parameters section.
 */
using Allanor.WaveManager.Client.Components.ActionComponents.ViewModels;
using Allanor.WaveManager.Shared.DTO.Actions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;

namespace Allanor.WaveManager.Client.Components.ActionComponents;

public partial class RunPingTestActionComponent
{

    public override async Task SendActionRequests()
    {

        var testActionResultDTO = await _productService.RunPingTestAPI(new RunPingTestRequestDTO
        {
            SourceProductId = _sourceProductActionVM.ProductId,
            TargetIPAddress = _destinationIPAddress
        });

        HandleNetworkTestResult(testActionResultDTO);
    }

    protected override string GetSourceDescription() => _localize["Source"];
    protected override string GetDestinationDescription() => _localize["Target"];
    protected override string GetExportFileName() => $"{_localize["Ping"]}_{DateTime.Now}";
    /// <summary>
    /// Ping has no advanced parameters, so this check always passes.
    /// </summary>
    protected override bool AreAdvancedTestPArametersValid() => true;
    protected override RenderFragment GetAdvancedTestParametersRenderFragment() => builder => { };
}
