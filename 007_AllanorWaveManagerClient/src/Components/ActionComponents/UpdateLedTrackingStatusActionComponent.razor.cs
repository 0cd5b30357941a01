/*
 * Sends one request that turns LED tracking on or off for every selected product, then turns each
 * per-product result into a status message for HandleActionResponses.
 */
using Allanor.WaveManager.Client.Components.ActionComponents.ViewModels;
using Allanor.WaveManager.Shared.DTO.Actions;
using Blazored.Modal;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Components;

namespace Allanor.WaveManager.Client.Components.ActionComponents;

public partial class UpdateLedTrackingStatusActionComponent
{
    [Inject] private IStringLocalizer<UpdateLedTrackingStatusActionComponent> _localize { get; set; }

    /// <summary>
    /// Preset durations are keyed by minutes, so key 30 is shown as "30 minutes".
    /// </summary>
    protected override Dictionary<int, string> GetDurationValue2DurationDescriptions() => new()
    {
        { 1, "1 minute" },
        { 2, "2 minutes" },
        { 5, "5 minutes" },
        { 10, "10 minutes" },
        { 30, "30 minutes" },
        { 60, "60 minutes" }
    };

    /// <summary>
    /// Custom durations use a single unit, key 1, labelled in minutes.
    /// </summary>
    protected override Dictionary<int, string> GetCustomDurationUnits() => new()
    {
        { 1, "Minutes(s)" }
    };

    public override async Task SendActionRequests()
    {
        // IsActive is true only for Activate, so None also sends false. Duration_M is null for
        // Desactivate and is _updateStatusActionDuration otherwise.
        var actionResult = await _productService.UpdateMultipleLedTrackingStatusesAPI(
            new UpdateMultipleLedTrackingStatusesRequestDTO
            {
                ItemIds = _productActionVMs
                            .Where(p => p.IsSelected)
                            .Select(p => p.ProductId)
                            .ToArray(),
                IsActive = _updateStatusActionType == EUpdateStatusActionType.Activate,
                Duration_M = _updateStatusActionType == EUpdateStatusActionType.Desactivate
                    ? null
                    : _updateStatusActionDuration
            })
            .ConfigureAwait(false);

        // Each ProductId maps to "Success" or to "Error : " followed by its message. A null
        // response or a null list passes null, and a repeated ProductId makes ToDictionary throw.
        HandleActionResponses(actionResult?.ActionResults?.ToDictionary(ar => ar.ProductId,
                                                                        ar => ar.IsDone
                                                                                ? "Success"
                                                                                : "Error : " + ar.ErrorMessage));
    }

    protected override bool HasAdvancedSettings() => false; // no need here
    protected override RenderFragment GetAdvancedSettingRenderFragment() => builder => { };
}
