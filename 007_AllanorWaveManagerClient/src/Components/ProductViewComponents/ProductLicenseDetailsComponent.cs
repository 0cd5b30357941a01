/*
 * Renders a collapsible panel, open at first, whose body is a small table of the product's license
 * details read from ProductVM. The license level row is always present. The renewal state,
 * reserved tokens and expiration rows appear only when _deploymentManager.IsOnPremiseActivated is
 * false. A waiting level row appears only when one is set. Every row is built by AddDetailRow,
 * which wraps its cells in a region.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Allanor.WaveManager.Client.Components.ProductViewComponents.ViewModels;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Shared.Extensions;
using Microsoft.Extensions.Localization;

namespace Allanor.WaveManager.Client.Components.ProductViewComponents
{
    public class ProductLicenseDetailsComponent : WMComponentBase
    {
        [Parameter] 
        public ProductVM ProductVM { get; set; } = default!;
		
		[Inject]
		private IStringLocalizer<ProductLicenseDetailsComponent> _localize { get; set; } = default!;

        [Inject]
        private IJSRuntime JSRuntime { get; set; } = default!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "m-2");
            // Title and ChildContent are handed to the collapse component as render fragments, so
            // they are built when that component renders them and read ProductVM at that moment.
            builder.OpenComponent<CollapseIconComponent>(2);
            builder.AddComponentParameter(3, "BeginOpen", true);
            builder.AddAttribute(4, "Title", (RenderFragment)(title =>
            {
                title.OpenElement(5, "p");
                title.AddAttribute(6, "class", "m-0 prd-detail-title");
                title.AddContent(7, _localize["License Details"].Value);
                title.CloseElement();
            }));
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(9, "table");
                content.AddAttribute(10, "class", "m-2 table-sm table-striped");
                content.AddAttribute(11, "style", "font-size:0.8em;");
                // Each row has its own outer sequence number, from 12 to 16, so the diff matches
                // rows correctly when the conditional rows below appear or disappear.
                AddDetailRow(content, 12, _localize["License level"], ProductVM.LicenseLevel.GetDescription());
                if (!_deploymentManager.IsOnPremiseActivated)
                {
                    AddDetailRow(content, 13, _localize["Automatic license renewal state"], ProductVM.AutomaticLicenseRenewalState);
                    AddDetailRow(content, 14, _localize["Reserved token(s)"], ProductVM.ReservedTokenNumber);
                    AddDetailRow(content, 15, _localize["License expiration date and time"], ProductVM.LicenseExpirationDateTime);
                }
                if (ProductVM.WaitingLicenseLevel.HasValue)
                    AddDetailRow(content, 16, _localize["Waiting License level"], ProductVM.WaitingLicenseLevel.Value.GetDescription());
                content.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Adds a table row made of a label and its value
        /// </summary>
        private static void AddDetailRow(RenderTreeBuilder builder, int sequence, string label, object? value)
        {
            // The region gives the row its own sequence space, so the inner numbers 0 to 6 can
            // repeat for every row without clashing with the caller's numbers.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "tr");
            builder.OpenElement(1, "td");
            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "class", "m-0 fw-normal");
            builder.AddContent(4, label);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(5, "td");
            // The value is taken as an object, so a token count or a date is rendered through its
            // string form.
            builder.AddContent(6, value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }
	}
}
