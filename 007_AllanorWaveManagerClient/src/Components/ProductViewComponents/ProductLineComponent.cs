/*
 * Renders one table row for a product: a selection checkbox, photo and model, text cells, roles,
 * configuration state, storage bar and license level, mostly tinted with the product's state
 * color. Double-clicking the row asks the parent, through ProductDetailRequested, to show the
 * detail. Highlighting is driven separately by signals. Each line listens for detail-requested and
 * close-detail signals and sets _isCurrentProductDetailDisplayed, which the next render turns into
 * the selected-element class. Plain text cells go through AddTextCell, which reads CellStyle for
 * their color.
 */
using Allanor.WaveManager.Client.Components.ProductViewComponents.ViewModels;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Extensions.Localization;
using System;

namespace Allanor.WaveManager.Client.Components.ProductViewComponents
{
    public class ProductLineComponent : WMComponentBase, IListener<ProductDetailRequestedWebAssemblySignal>, IListener<CloseProductDetailRequestedWebAssemblySignal>
    {
        /// <summary>
        /// ProductVM displayed in this line
        /// </summary>
        [Parameter]
        public ProductVM ProductVM { get; set; } = default!;

        /// <summary>
        /// Product detail must be displayed
        /// </summary>
        [Parameter]
        public EventCallback<ProductVM> ProductDetailRequested { get; set; }
		
		/// <summary>
		/// Lazy loading translations
		/// </summary>
		[Inject]
		private IStringLocalizer<ProductLineComponent> _localize { get; set; } = default!;

        [Inject]
        private IJSRuntime JSRuntime { get; set; } = default!;

        /// <summary>
        /// Set as parameter to update binding
        /// <remarks>
        /// This property is set when a ProductDetailRequestedWebAssemblySignal. We compare id set in the signal with me id. if equels we are the selected one and we display it differently.
        /// If another component than me set this property, (e.g. another ProductLineComponent) we are not the selected one anymore and we will display ourself as an ordinary line
        /// </remarks>
        /// </summary>
        private bool _isCurrentProductDetailDisplayed;

        /// <summary>
        /// Signal handling
        /// </summary>
        /// <param name="signal"></param>
        public void Handle(ProductDetailRequestedWebAssemblySignal signal)
        {
            if (signal.SelectedProductDTO != null && signal.SelectedProductDTO.Id == ProductVM.UniqueId)
                this._isCurrentProductDetailDisplayed = true;
            else
                this._isCurrentProductDetailDisplayed = false;
            // The flag change is not visible until the component renders again, which
            // StateHasChanged requests.
            StateHasChanged();
        }

        /// <summary>
        /// Signal handling
        /// </summary>
        /// <param name="signal"></param>
        public void Handle(CloseProductDetailRequestedWebAssemblySignal signal)
        {
            // Closing the detail clears the highlight on every line, whatever product was being
            // shown.
            this._isCurrentProductDetailDisplayed = false;
            StateHasChanged();
        }

        /// <summary>
        /// These are Bootstrap display classes. Medium-screen cells are hidden below the md
        /// breakpoint and large-screen cells below the xl breakpoint, so narrow screens keep only
        /// the checkbox, model and serial number columns.
        /// </summary>
        private const string AlwaysVisibleCell = "d-table-cell align-middle";
        private const string MediumScreenCell = "d-none d-md-table-cell align-middle";
        private const string LargeScreenCell = "d-none d-xl-table-cell align-middle";

        /// <summary>
        /// Style applied to every cell according to the product state
        /// </summary>
        private string CellStyle => "color:" + ProductVM.ProductStateColor;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "tr");
            // A double click only raises ProductDetailRequested with this line's ProductVM. The
            // highlight is not set here but in Handle, when a detail-requested signal arrives.
            builder.AddAttribute(1, "ondblclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ProductDetailRequested.InvokeAsync(ProductVM)));
            builder.AddAttribute(2, "class", _isCurrentProductDetailDisplayed ? "selected-element" : "");
            builder.AddAttribute(3, "style", "cursor:pointer");

            // Selection checkbox
            builder.OpenElement(4, "td");
            // The checkbox cell gets no CellStyle, so it is not tinted by the state color.
            builder.AddAttribute(5, "class", AlwaysVisibleCell);
            builder.OpenElement(6, "input");
            builder.AddAttribute(7, "type", "checkbox");
            // This is two-way binding done by hand. The checked attribute shows IsSelected, and
            // onchange writes the new bool back through the binder. SetUpdatesAttributeName tells
            // the renderer that this event changes checked, so the DOM and the render tree stay in
            // step.
            builder.AddAttribute(8, "checked", BindConverter.FormatValue(ProductVM.IsSelected));
            builder.AddAttribute(9, "onchange", EventCallback.Factory.CreateBinder(this, new Action<bool>(value => ProductVM.IsSelected = value), ProductVM.IsSelected));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.CloseElement();

            // Photo and model
            builder.OpenElement(10, "td");
            builder.AddAttribute(11, "class", AlwaysVisibleCell);
            builder.AddAttribute(12, "style", CellStyle);
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "my-1 d-flex justify-content-start align-items-center");
            builder.OpenElement(15, "img");
            // The photo URL is built from the product code; if loading fails, the browser swaps in
            // a fixed fallback photo URL.
            builder.AddAttribute(16, "src", "/api/Photo/small/" + ProductVM.Code.ToString());
            builder.AddAttribute(17, "onerror", "this.src='/api/Photo/small/-1'");
            builder.AddAttribute(18, "class", "me-2");
            builder.AddAttribute(19, "width", "62");
            builder.AddAttribute(20, "height", "35");
            builder.CloseElement();
            builder.AddContent(21, ProductVM.Model);
            // A spinner follows the model name while the product is in the Updating state.
            if (ProductVM.State == EProductState.Updating)
                builder.AddMarkupContent(22, "<i class=\"fa  fa-lg fa-spinner fa-spin ms-2\"></i>");
            builder.CloseElement();
            builder.CloseElement();

            // Each text cell takes its own outer sequence number, from 23 to 30, and AddTextCell
            // opens a region so its inner numbers do not collide with these.
            AddTextCell(builder, 23, MediumScreenCell, ProductVM.GroupName);
            AddTextCell(builder, 24, AlwaysVisibleCell, ProductVM.SerialNumber);
            AddTextCell(builder, 25, LargeScreenCell, ProductVM.UniqueId);
            AddTextCell(builder, 26, LargeScreenCell, ProductVM.FirmwareId);
            AddTextCell(builder, 27, MediumScreenCell, ProductVM.Version);
            AddTextCell(builder, 28, MediumScreenCell, ProductVM.IPAddress);
            AddTextCell(builder, 29, LargeScreenCell, ProductVM.Hostname);
            AddTextCell(builder, 30, MediumScreenCell, ProductVM.Description);

            // Roles
            builder.OpenElement(31, "td");
            builder.AddAttribute(32, "class", MediumScreenCell);
            builder.AddAttribute(33, "style", CellStyle);
            builder.OpenComponent<ProductRoleLineComponent>(34);
            builder.AddComponentParameter(35, "ProductVM", ProductVM);
            builder.CloseComponent();
            builder.CloseElement();

            // Configuration state
            builder.OpenElement(36, "td");
            builder.AddAttribute(37, "class", MediumScreenCell);
            builder.AddAttribute(38, "style", CellStyle);
            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "my-1 d-flex align-items-center");
            builder.OpenElement(41, "i");
            // The icon class comes from the view model, with a right margin added to separate it
            // from the description text.
            builder.AddAttribute(42, "class", ProductVM.ProductConfigurationStateIcon + " me-2");
            builder.AddAttribute(43, "aria-hidden", "true");
            builder.CloseElement();
            builder.AddContent(44, ProductVM.ProductConfigurationStateDescription);
            builder.CloseElement();
            builder.CloseElement();

            // Storage usage
            builder.OpenElement(45, "td");
            builder.AddAttribute(46, "class", MediumScreenCell);
            builder.AddAttribute(47, "style", CellStyle);
            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "progress");
            builder.AddAttribute(50, "role", "progressbar");
            builder.AddAttribute(51, "aria-label", _localize["Storage usage"].Value);
            // UsedDataSize_Pr feeds the accessible value, the bar width and the label. For
            // example, 42 gives the style "width: 42%" and the text "42%", read against the
            // declared range of 0 to 100.
            builder.AddAttribute(52, "aria-valuenow", (object)ProductVM.UsedDataSize_Pr);
            builder.AddAttribute(53, "aria-valuemin", "0");
            builder.AddAttribute(54, "aria-valuemax", "100");
            builder.OpenElement(55, "div");
            builder.AddAttribute(56, "class", "progress-bar " + ProductVM.StorageSpaceClass);
            // The bar background uses the same state color that CellStyle applies to the text.
            builder.AddAttribute(57, "style", "width: " + ProductVM.UsedDataSize_Pr.ToString() + "%; background:" + ProductVM.ProductStateColor);
            builder.AddContent(58, (object)ProductVM.UsedDataSize_Pr);
            builder.AddContent(59, "%");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // License level
            builder.OpenElement(60, "td");
            builder.AddAttribute(61, "class", MediumScreenCell);
            builder.AddAttribute(62, "style", CellStyle);
            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "my-1 d-flex align-items-center");
            builder.OpenElement(65, "i");
            builder.AddAttribute(66, "class", ProductVM.LicenseLevelIcon + " me-2");
            builder.AddAttribute(67, "aria-hidden", "true");
            builder.CloseElement();
            builder.AddContent(68, ProductVM.LicenseLevel.GetDescription());
            // A spinner marks a pending license level change while WaitingLicenseLevel holds a
            // value.
            if (ProductVM.WaitingLicenseLevel.HasValue)
                builder.AddMarkupContent(69, "<i class=\"fa fa-lg fa-spinner fa-spin ms-2\"></i>");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Adds a cell displaying a single value
        /// </summary>
        private void AddTextCell(RenderTreeBuilder builder, int sequence, string cellClass, object? value)
        {
            // The region keeps the inner sequence numbers 0 to 5 local, so the same numbers serve
            // every text cell. The value sits inside a div with the nowrap table class.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "td");
            builder.AddAttribute(1, "class", cellClass);
            builder.AddAttribute(2, "style", CellStyle);
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "my-1 table-sm-nowrap-div");
            builder.AddContent(5, value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }
    }
}
