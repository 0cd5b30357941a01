/*
 * Renders one product as a clickable card by building the render tree by hand. The card highlights
 * itself from the `_isCurrentProductDetailDisplayed` flag, which the two signal handlers set or
 * clear before asking for a re-render. A radio in the corner toggles `ProductVM.IsSelected`, and a
 * click on the card body passes the `ProductVM` to the parent's `ProductDetailRequested` callback.
 * `BuildRenderTree` delegates the header, the three info rows and the indicator row to helper
 * methods. Each helper receives one sequence number and opens a region at it, so its own sequence
 * numbers can start again at 0.
 */
using Allanor.WaveManager.Client.Components.ProductViewComponents.ViewModels;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Components.ProductViewComponents
{
    public class ProductCardComponent : WMComponentBase, IListener<ProductDetailRequestedWebAssemblySignal>,
        IListener<CloseProductDetailRequestedWebAssemblySignal>
    {
        /// <summary>
        /// Set only while the latest detail request names this card's product; it adds the
        /// "selected-element" class to the outer div.
        /// </summary>
        private bool _isCurrentProductDetailDisplayed = false;

        [Parameter]
        public ProductVM ProductVM { get; set; }

        [Parameter]
        public EventCallback<ProductVM> ProductDetailRequested { get; set; }

        [Inject]
        private IStringLocalizer<ProductCardComponent> _localize { get; set; }

        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// The callback is created with `this` as receiver, so Blazor re-renders after it runs and
        /// the radio's checked state follows the flipped flag. Unlike a native radio, clicking a
        /// checked radio here clears it.
        /// </summary>
        private void OnProductSelectionChanged()
        {
            ProductVM.IsSelected = !ProductVM.IsSelected;
        }

        public void Handle(ProductDetailRequestedWebAssemblySignal signal)
        {

            // A null DTO or a request for another product's Id both clear the highlight, so
            // opening a different product removes it from this card.
            if (signal.SelectedProductDTO != null && signal.SelectedProductDTO.Id == ProductVM.UniqueId)
            {
                _isCurrentProductDetailDisplayed = true;
            }
            else
            {
                _isCurrentProductDetailDisplayed = false;
            }

            // The signal is not a UI event on this component, so a re-render must be requested for
            // the new class to appear.
            StateHasChanged();
        }

        public void Handle(CloseProductDetailRequestedWebAssemblySignal signal)
        {
            _isCurrentProductDetailDisplayed = false;
            StateHasChanged();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            // With the flag true, the class is "small-box mx-2 display-tick selected-element".
            // With it false, the string ends in a trailing space and has no selection class.
            builder.AddAttribute(1, "class", "small-box mx-2 display-tick " + (_isCurrentProductDetailDisplayed ? "selected-element" : ""));
            builder.AddAttribute(2, "style", "cursor: pointer; background-color: #f8f9fa; height: 210px; flex: 1 1 420px; margin:10px;");

            // Selection radio in the top right corner
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "style", "position: absolute; top:10px;right:10px;z-index:10;");
            builder.OpenElement(5, "input");
            builder.AddAttribute(6, "class", "form-check-input");
            builder.AddAttribute(7, "type", "radio");
            builder.AddAttribute(8, "checked", ProductVM.IsSelected);
            builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnProductSelectionChanged));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(10, "\r\n    ");

            // Card body, opens the product detail on click
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "inner container-fluid no-gutters d-flex flex-column mb-1");
            builder.AddAttribute(13, "style", "color:" + ProductVM.ProductStateColor);
            // The lambda captures the current view model, and the parent receives that instance
            // when the body is clicked.
            builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ProductDetailRequested.InvokeAsync(ProductVM)));
            // Stops the click from bubbling past the card body to enclosing elements.
            builder.AddEventStopPropagationAttribute(15, "onclick", true);

            // Each helper takes a single sequence number and wraps its content in a region, which
            // keeps its internal numbering separate from the numbers used here.
            BuildHeaderRow(builder, 16);
            builder.AddMarkupContent(17, "\r\n        ");
            // The label strings are localization keys, and `BuildLabeledValue` looks them up.
            // Values are passed as objects and rendered as text.
            BuildInfoRow(builder, 18, "col-6 produit-card", "Hostname :", ProductVM.Hostname, "col-6", "Description :", ProductVM.Description);
            builder.AddMarkupContent(19, "\r\n        ");
            BuildInfoRow(builder, 20, "col-6 produit-card", "Firmware :", ProductVM.FirmwareId, "col-6", "Version :", ProductVM.Version);
            builder.AddMarkupContent(21, "\r\n        ");
            BuildInfoRow(builder, 22, "col-6 produit-card", "Default IP Address :", ProductVM.IPAddress, "col-6 produit-card", "Serial :", ProductVM.SerialNumber);
            builder.AddMarkupContent(23, "\r\n        ");
            BuildIndicatorRow(builder, 24);

            builder.CloseElement();
            builder.CloseElement();
        }

        private void BuildHeaderRow(RenderTreeBuilder builder, int sequence)
        {
            // The region scopes sequence numbers 0 to 24 below to this helper, so they cannot
            // collide with the caller's numbers.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row no-gutters");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "col-6 d-flex flex-column");
            builder.OpenElement(4, "td");
            builder.AddAttribute(5, "class", "d-none d-xl-table-cell");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "d-flex");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "my-1");
            builder.OpenElement(10, "i");
            // Both the icon class and its color come from the view model, so a state change shows
            // up here without any change to this markup.
            builder.AddAttribute(11, "class", ProductVM.ProductConfigurationStateIcon);
            builder.AddAttribute(12, "style", "color:" + ProductVM.ProductConfigurationStateColor + ";");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(13, "\r\n            ");

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "col-6");
            builder.OpenElement(16, "img");
            // The image path is built from `Code`. If loading fails, the inline onerror handler
            // switches `src` to the fixed fallback path.
            builder.AddAttribute(17, "src", "/api/Photo/large/" + ProductVM.Code.ToString());
            builder.AddAttribute(18, "onerror", "this.src='/api/Photo/large/-1'");
            builder.AddAttribute(19, "width", "134");
            builder.AddAttribute(20, "height", "92");
            builder.CloseElement();
            builder.AddMarkupContent(21, "\r\n                ");
            builder.OpenElement(22, "label");
            builder.AddAttribute(23, "class", "m-0");
            builder.AddContent(24, ProductVM.Model);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Emits one "row no-gutters" div holding two labeled values side by side, each inside its
        /// own nested region.
        /// </summary>
        private void BuildInfoRow(RenderTreeBuilder builder, int sequence,
            string leftClass, string leftLabel, object leftValue,
            string rightClass, string rightLabel, object rightValue)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row no-gutters");
            BuildLabeledValue(builder, 2, leftClass, leftLabel, leftValue);
            builder.AddMarkupContent(3, "\r\n            ");
            BuildLabeledValue(builder, 4, rightClass, rightLabel, rightValue);
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void BuildLabeledValue(RenderTreeBuilder builder, int sequence, string cssClass, string label, object value)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", cssClass);
            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "class", "m-0");
            // The label acts as a key into the localizer. `IStringLocalizer` returns the key
            // itself when no translation exists, so unlocalized labels still show.
            builder.AddContent(4, _localize[label].Value);
            builder.CloseElement();
            builder.AddContent(5, " ");
            builder.AddContent(6, value);
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void BuildIndicatorRow(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row no-gutters");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "col-12 produit-card ms-n2");

            // The condition is negated, so this icon appears only when the product is not
            // reachable. Passing a null count suppresses the badge.
            BuildIndicator(builder, 4, !ProductVM.IsReachable, "Is reachable",
                "<i class=\"fas fa-times-circle me-1\" style=\"color:#F08080;\"></i>", null);
            builder.AddMarkupContent(5, "\r\n                ");
            // For example, `MeshWirelessInterfacesNumber` = 2 gives a visible "d-inline-block" div
            // with a badge showing 2. A value of 0 still emits the div, but it is hidden by
            // "d-none".
            BuildIndicator(builder, 6, ProductVM.Role.MeshWirelessInterfacesNumber > 0, "Nb of meshes roles",
                "<i class=\"fas fa-th me-1\" style=\"color:#8A2BE2;\"></i>", ProductVM.Role.MeshWirelessInterfacesNumber);
            builder.AddMarkupContent(7, "\r\n                ");
            BuildIndicator(builder, 8, ProductVM.Role.AccessPointWirelessInterfacesNumber > 0, "Nb of APs roles",
                "<i class=\"fas fa-broadcast-tower me-1\" style=\"color:#4169E1;\"></i>", ProductVM.Role.AccessPointWirelessInterfacesNumber);
            builder.AddMarkupContent(9, "\r\n                ");
            BuildIndicator(builder, 10, ProductVM.Role.ClientWirelessInterfacesNumber > 0, "Nb of clients roles",
                "<i class=\"fas fa-network-wired me-1\" style=\"color:#A9A9A9;\"></i>", ProductVM.Role.ClientWirelessInterfacesNumber);

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void BuildIndicator(RenderTreeBuilder builder, int sequence, bool isVisible, string title, string iconMarkup, object count)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            // A hidden indicator is still rendered, only with "d-none", so the tree shape stays
            // the same whichever indicators are visible.
            builder.AddAttribute(1, "class", "mx-2 my-1 " + (isVisible ? "d-inline-block" : "d-none"));
            builder.OpenElement(2, "h6");
            builder.AddAttribute(3, "title", _localize[title].Value);
            // The icon string is inserted as raw markup rather than escaped text.
            builder.AddMarkupContent(4, iconMarkup);
            // Only a null count skips the badge. A boxed 0 is not null, so a zero-count role
            // indicator still carries a badge inside its hidden div.
            if (count != null)
            {
                builder.OpenElement(5, "span");
                builder.AddAttribute(6, "class", "badge badge-secondary");
                builder.AddContent(7, count);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }
    }
}
