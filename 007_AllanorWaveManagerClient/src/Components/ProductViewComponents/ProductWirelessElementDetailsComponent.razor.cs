/*
 * Shows a collapsible, initially open panel of wireless settings for one element: band, WiFi mode,
 * channel width, primary channel and maximal transmit power. Each time parameters are set, it
 * fetches the wireless element for ElementVM.Id from WirelessElementService and wraps the result
 * in a WirelessElementVM. BuildRenderTree reads that view model to fill a one-row table. While
 * nothing has been loaded, the panel opens onto an empty container instead of the table.
 */
using Microsoft.AspNetCore.Components;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Allanor.WaveManager.Client.Components.ProductViewComponents.ViewModels;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Shared.Extensions;
using System;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Components.ProductViewComponents;

public class ProductWirelessElementDetailsComponent : ComponentBase
{
    /// <summary>
    /// Holds the last successfully fetched element; it is replaced only when a fetch returns a
    /// value.
    /// </summary>
    private WirelessElementVM _wirelessElementVM;

    [Parameter]
    public ElementVM ElementVM { get; set; }

    [Inject] private IStringLocalizer<ProductWirelessElementDetailsComponent> _localize { get; set; }
    [Inject] private WirelessElementService _wirelessElementService { get; set; }
    [Inject] private IJSRuntime JSRuntime { get; set; }

    #region Life Cycle

    /// <summary>
    /// Runs on the first render and again whenever the parent passes parameters, even unchanged
    /// ones, so every such pass issues a new service call.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        await RefreshWirelessElementAsync();
    }

    private async Task RefreshWirelessElementAsync()
    {
        // ElementVM is read without a null check, so the parent must always pass it.
        var wirelessElementDTO = (await _wirelessElementService.GetProductItemAPI(ElementVM.Id));
        // On a null result the field keeps its previous value. The panel therefore goes on showing
        // the element loaded earlier, or stays empty if nothing has loaded yet.
        if (wirelessElementDTO is not null)
            _wirelessElementVM = new WirelessElementVM(wirelessElementDTO);
    }

    #endregion


    /// <summary>
    /// Title and ChildContent are passed to CollapseIconComponent as RenderFragment lambdas; each
    /// lambda writes to its own builder, and its sequence numbers only need to be fixed literals
    /// within that fragment.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "m-2");

        __builder.OpenComponent<CollapseIconComponent>(2);
        __builder.AddComponentParameter(3, "BeginOpen", true);
        __builder.AddAttribute(4, "Title", (RenderFragment)((__builder2) =>
        {
            __builder2.OpenElement(5, "p");
            __builder2.AddAttribute(6, "class", "m-0 prd-detail-title");
            __builder2.AddContent(7, _localize["Advanced Wireless Details"]);
            __builder2.CloseElement();
        }));
        __builder.AddAttribute(8, "ChildContent", (RenderFragment)((__builder2) =>
        {
            __builder2.OpenElement(9, "div");
            __builder2.AddAttribute(10, "class", "mt-2 d-flex");

            // Checked at render time, because the first render can happen before the awaited fetch
            // in OnParametersSetAsync completes.
            if (_wirelessElementVM != null)
            {
                __builder2.OpenElement(11, "table");
                __builder2.AddAttribute(12, "class", "m-2 table-sm table-hover flex-grow-1 table-responsive");
                __builder2.AddAttribute(13, "style", "font-size:0.8em;");
                // The five header columns must stay in the same order as the five data cells
                // below.
                __builder2.OpenElement(14, "thead");

                __builder2.OpenElement(15, "tr");
                __builder2.OpenElement(16, "th");
                __builder2.AddAttribute(17, "class", "text-nowrap overflow-hidden");
                __builder2.AddContent(18, _localize["Band"]);
                __builder2.CloseElement();

                __builder2.AddMarkupContent(19, "\r\n                                ");
                __builder2.OpenElement(20, "th");
                __builder2.AddAttribute(21, "class", "text-nowrap overflow-hidden");
                __builder2.AddContent(22, _localize["WiFi Mode"]);
                __builder2.CloseElement();

                __builder2.AddMarkupContent(23, "\r\n                                ");
                __builder2.OpenElement(24, "th");
                __builder2.AddAttribute(25, "class", "text-nowrap overflow-hidden");
                __builder2.AddContent(26, _localize["ChannelWidth"]);
                __builder2.CloseElement();

                __builder2.AddMarkupContent(27, "\r\n                                ");
                __builder2.OpenElement(28, "th");
                __builder2.AddAttribute(29, "class", "text-nowrap overflow-hidden");
                __builder2.AddContent(30, _localize["Channel"]);
                __builder2.CloseElement();

                __builder2.AddMarkupContent(31, "\r\n                                ");
                __builder2.OpenElement(32, "th");
                __builder2.AddAttribute(33, "class", "text-nowrap overflow-hidden");
                __builder2.AddContent(34, (_localize["Maximal Transmit Power (dBm)"]));
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();

                __builder2.AddMarkupContent(35, "\r\n                        ");
                __builder2.OpenElement(36, "tbody");
                __builder2.AddAttribute(37, "style", "background-color:#f8f9fa;");
                __builder2.OpenElement(38, "tr");
                __builder2.AddAttribute(39, "style", "cursor:pointer");
                __builder2.OpenElement(40, "td");
                __builder2.AddAttribute(41, "class", "text-nowrap overflow-hidden");
                // Band, WiFi mode and channel width are passed through the GetDescription
                // extension, while the primary channel below is shown as its raw value.
                __builder2.AddContent(42, _wirelessElementVM.Band.GetDescription());
                __builder2.CloseElement();

                __builder2.AddMarkupContent(43, "\r\n                                ");
                __builder2.OpenElement(44, "td");
                __builder2.AddAttribute(45, "class", "text-nowrap overflow-hidden");
                __builder2.AddContent(46, _wirelessElementVM.WiFiMode.GetDescription());
                __builder2.CloseElement();

                __builder2.AddMarkupContent(47, "\r\n                                ");
                __builder2.OpenElement(48, "td");
                __builder2.AddAttribute(49, "class", "text-nowrap overflow-hidden");
                __builder2.AddContent(50, _wirelessElementVM.ChannelWidth.GetDescription());
                __builder2.CloseElement();

                __builder2.AddMarkupContent(51, "\r\n                                ");
                __builder2.OpenElement(52, "td");
                __builder2.AddAttribute(53, "class", "text-nowrap overflow-hidden");
                __builder2.AddContent(54, _wirelessElementVM.PrimaryChannel);
                __builder2.CloseElement();

                __builder2.AddMarkupContent(55, "\r\n                                ");
                __builder2.OpenElement(56, "td");
                __builder2.AddAttribute(57, "class", "text-nowrap overflow-hidden");
                // Casting to object? lets the null-coalescing operator combine the power value
                // with a string fallback. When MaximalTransmitPower_dBm is null, the cell shows
                // the fixed, non-localized text "Maximal"; otherwise it shows the value itself,
                // such as 20.
                __builder2.AddContent(58, (object?)_wirelessElementVM.MaximalTransmitPower_dBm ?? "Maximal");
                __builder2.CloseElement();

                // Closes the data row, the tbody and the table, in that order.
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
            }

            // Closes the flex container, which is rendered even when no element has loaded.
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
        __builder.CloseElement();
    }
}
