/*
 * Renders a collapsible, initially open list of the warning flags set on the given product. When
 * the product has no warnings, it renders only an empty margin div. The list appears only when the
 * licensed feature manager authorizes SYSTEM_ADVANCED_DETAILS for the product's license level;
 * otherwise a localized notice takes its place.
 */
using Microsoft.AspNetCore.Components;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Shared.LicensedFeatureManagers;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Allanor.WaveManager.Client.Components.ProductViewComponents.ViewModels;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Components.ProductViewComponents;

public class ProductWarningStateComponent : ComponentBase
{
    /// <summary>
    /// Read without a null check during rendering, so the parent must supply it before this
    /// component renders.
    /// </summary>
    [Parameter] public ProductVM ProductVM { get; set; }
    [Inject] private IStringLocalizer<ProductWarningStateComponent> _localize { get; set; }
    [Inject] private ILicensedFeatureManager _licensedFeatureManager { get; set; }
    [Inject] private IJSRuntime JSRuntime { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "m-2");

        // Comparing against None skips the whole collapse section, leaving just the empty outer
        // div.
        if (ProductVM.WarningStates != EProductWarningState.None)
        {
            __builder.OpenComponent<CollapseIconComponent>(2);
            __builder.AddComponentParameter(3, "BeginOpen", true);
            __builder.AddAttribute(4, "Title", (RenderFragment)((__builder2) =>
            {
                __builder2.OpenElement(5, "p");
                __builder2.AddAttribute(6, "class", "m-0 prd-detail-title");
                __builder2.AddContent(7, _localize["Warning States"]);
                __builder2.CloseElement();
            }));
            __builder.AddAttribute(8, "ChildContent", (RenderFragment)((__builder2) =>
            {
                if (_licensedFeatureManager.IsFeatureAuthorized(ProductVM.LicenseLevel, ELicensedFeature.SYSTEM_ADVANCED_DETAILS))
                {
                    __builder2.OpenElement(9, "table");
                    __builder2.AddAttribute(10, "class", "m-2 table-sm table-striped");
                    __builder2.AddAttribute(11, "style", "font-size:0.8em;");


                    // Walks every defined value of the flags enum and emits one row for each flag
                    // contained in WarningStates. For example, if WarningStates combines two
                    // flags, exactly those two rows appear, in ascending value order.
                    foreach (EProductWarningState enumValue in Enum.GetValues(typeof(EProductWarningState)))
                    {
                        // None is excluded explicitly because HasFlag with a zero value always
                        // returns true, which would add a None row to every list.
                        if (enumValue != EProductWarningState.None && ProductVM.WarningStates.HasFlag(enumValue))
                        {
                            __builder2.OpenElement(12, "tr");
                            __builder2.OpenElement(13, "td");
                            // The localization key includes the "- " prefix, so translation
                            // resources need an entry with that prefix for each description.
                            __builder2.AddContent(14, _localize["- " + enumValue.GetDescription()]);
                            __builder2.CloseElement();
                            __builder2.CloseElement();
                        }
                    }
                    __builder2.CloseElement();
                }
                else
                {
                    __builder2.OpenElement(15, "div");
                    __builder2.AddContent(16, _localize["The product license does not permit displaying this data"]);
                    __builder2.CloseElement();
                }
            }));
            __builder.CloseComponent();
        }
        __builder.CloseElement();
    }
}
