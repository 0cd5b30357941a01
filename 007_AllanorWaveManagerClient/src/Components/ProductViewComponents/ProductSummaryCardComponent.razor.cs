/*
 * Shows a clickable summary card for one product. On initialization it looks up the product whose
 * Id equals the ProductId parameter and wraps it in a ProductVM with default client settings. It
 * then renders the product's photo, hostname, description, serial number, IP address and firmware.
 * Until that lookup finishes, the card holds only a spinner. Clicking anywhere on the card
 * publishes a ProductDetailRequestedWebAssemblySignal through the SignalManager, carrying the view
 * model, and leaves the response to whichever components subscribe.
 */
using Allanor.WaveManager.Client.Components.ProductViewComponents.ViewModels;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Microsoft.JSInterop;
namespace Allanor.WaveManager.Client.Components.ProductViewComponents;


public class ProductSumarryCardComponent : ComponentBase
{
    /// <summary>
    /// Null until OnInitializedAsync assigns it; BuildRenderTree uses that null to choose between
    /// the spinner and the card body.
    /// </summary>
    private ProductVM _productVM;

    [Parameter]
    public string? ProductId { get; set; }

    [Inject] private IStringLocalizer<ProductSumarryCardComponent> _localize { get; set; }
    [Inject] private ProductService _productService { get; set; }
    [Inject] private SignalManager _signalManager { get; set; }
    [Inject] private IJSRuntime JSRuntime { get; set; }

    #region Life Cycle

    protected override async Task OnInitializedAsync()
    {
        // Filters the service's items with a predicate on Id and keeps the first match;
        // FirstOrDefault gives null when nothing matches, and that null is passed on to the
        // ProductVM constructor.
        var retrieveProduct = (await _productService.GetFilteredItemsAsync(p => p.Id == ProductId)).FirstOrDefault();
        // A freshly constructed ClientSettingDTO is passed, so the view model is built with
        // default-constructed settings.
        _productVM = new ProductVM(retrieveProduct, new ClientSettingDTO());
    }
    #endregion

    #region UI Event Handling
    private void OnProductDetailsRequested()
    {
        _signalManager.PublishWebAssemblySignal(new ProductDetailRequestedWebAssemblySignal(_productVM));
    }
    #endregion

    /// <summary>
    /// Sequence numbers are fixed literals that increase in source order, which Blazor's diffing
    /// relies on to match frames between renders. The spinner branch and the body branch use
    /// distinct numbers, and new calls should get new literals rather than computed ones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "card m-0");
        // The click handler is attached to the outer div before the null check, so the card is
        // clickable even while the spinner is showing.
        __builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnProductDetailsRequested));
        __builder.AddAttribute(3, "style", "cursor:pointer");

        if (_productVM == null)
        {
            __builder.OpenComponent<SpinnerComponent>(4);
            __builder.CloseComponent();
        }
        else
        {
            __builder.OpenElement(5, "div");
            __builder.AddAttribute(6, "class", "card-body d-flex flex-row align-items-center p-3");

            __builder.OpenElement(7, "div");
            // With Bootstrap's d-none plus d-md-flex, the photo is hidden on screens narrower than
            // the md breakpoint.
            __builder.AddAttribute(8, "class", "d-md-flex justify-content-center px-3 d-none");
            __builder.OpenElement(9, "img");
            __builder.AddAttribute(10, "src", "/api/Photo/large/" + _productVM.Code.ToString());
            // If the photo request fails, the inline handler swaps the source to the fixed -1 path
            // of the same endpoint.
            __builder.AddAttribute(11, "onerror", "this.src='/api/Photo/large/-1'");
            __builder.AddAttribute(12, "style", "height:92px;width:auto;");
            __builder.CloseElement();
            __builder.CloseElement();

            // Literal whitespace between elements, carried over from the markup layout; it does
            // not change the card's content.
            __builder.AddMarkupContent(13, "\r\n            ");
            __builder.OpenElement(14, "div");
            __builder.AddAttribute(15, "class", "d-flex flex-column me-3");

            __builder.OpenElement(16, "h3");
            __builder.AddAttribute(17, "class", "card-title ");
            __builder.AddContent(18, _productVM.Hostname);
            __builder.CloseElement();

            __builder.AddMarkupContent(19, "\r\n                ");
            __builder.OpenElement(20, "p");
            __builder.AddAttribute(21, "class", "fw-light m-0 d-none d-md-block");
            __builder.AddAttribute(22, "style", "font-size:0.9em");
            __builder.OpenElement(23, "label");
            __builder.AddAttribute(24, "class", "m-0 fw-light");
            __builder.AddAttribute(25, "style", "font-size:0.9em");
            __builder.AddContent(26, _localize["Description :"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(27, "\r\n                    ");
            __builder.AddContent(28, _productVM.Description);
            __builder.CloseElement();

            __builder.AddMarkupContent(29, "\r\n                ");
            __builder.OpenElement(30, "p");
            __builder.AddAttribute(31, "class", "fw-light m-0 d-none d-md-block");
            __builder.AddAttribute(32, "style", "font-size:0.9em");
            __builder.OpenElement(33, "label");
            __builder.AddAttribute(34, "class", "m-0 fw-light");
            __builder.AddAttribute(35, "style", "font-size:0.9em");
            __builder.AddContent(36, _localize["Serial Number :"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(37, "\r\n                    ");
            __builder.AddContent(38, _productVM.SerialNumber);
            __builder.CloseElement();

            __builder.AddMarkupContent(39, "\r\n                ");
            __builder.OpenElement(40, "p");
            // Unlike the description, serial number and firmware rows, this row has no d-none, so
            // the IP address stays visible on small screens.
            __builder.AddAttribute(41, "class", "fw-light m-0");
            __builder.AddAttribute(42, "style", "font-size:0.9em");
            __builder.OpenElement(43, "label");
            __builder.AddAttribute(44, "class", "m-0 fw-light");
            __builder.AddAttribute(45, "style", "font-size:0.9em");
            __builder.AddContent(46, _localize["IP Address :"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(47, "\r\n                    ");
            __builder.AddContent(48, _productVM.IPAddress);
            __builder.CloseElement();

            __builder.AddMarkupContent(49, "\r\n                ");
            __builder.OpenElement(50, "p");
            __builder.AddAttribute(51, "class", "fw-light m-0 d-none d-md-block");
            __builder.AddAttribute(52, "style", "font-size:0.9em");
            __builder.OpenElement(53, "label");
            __builder.AddAttribute(54, "class", "m-0 fw-light");
            __builder.AddAttribute(55, "style", "font-size:0.9em");
            __builder.AddContent(56, _localize["Firmware :"]);
            __builder.CloseElement();
            __builder.AddMarkupContent(57, "\r\n                    ");
            // Firmware is shown as the firmware id and the version joined by " - "; for example,
            // an id of 12 and a version of 3.1 render as "12 - 3.1".
            __builder.AddContent(58, _productVM.FirmwareId);
            __builder.AddContent(59, " - ");
            __builder.AddContent(60, _productVM.Version);
            __builder.CloseElement();

            // Closes the text column and then the card body; the final CloseElement below closes
            // the outer card div for both branches.
            __builder.CloseElement();
            __builder.CloseElement();
        }

        __builder.CloseElement();
    }
}
