/*
 * Renders one table row for a single WmlogVM, with cells for local creation time, type description
 * and description text, in that order, for SortingGrid rows.
 */
using Microsoft.AspNetCore.Components;

using Allanor.WaveManager.Shared.DTO.Logging;
using Microsoft.JSInterop;
using Allanor.WaveManager.Client.Components.ProductLogComponents.ViewModels;

namespace Allanor.WaveManager.Client.Components.ProductLogComponents
{
    public partial class ProductWmlogLineComponent : Microsoft.AspNetCore.Components.ComponentBase
    {
        /// <summary>
        /// Must be set before rendering; BuildRenderTree reads its properties without a null check.
        /// </summary>
        [Parameter] public WmlogVM WmlogVM { get; set; }
        [Inject] private IJSRuntime JSRuntime { get; set; }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
        {
            #region Markup
            builder.OpenElement(0, "tr");
            builder.OpenElement(1, "td");
            builder.AddContent(2, WmlogVM.CreationDateTime);
            builder.CloseElement();
            builder.AddMarkupContent(3, "\r\n    ");
            builder.OpenElement(4, "td");
            builder.AddContent(5, WmlogVM.Type);
            builder.CloseElement();
            builder.AddMarkupContent(6, "\r\n    ");
            builder.OpenElement(7, "td");
            builder.AddContent(8, WmlogVM.Description);
            builder.CloseElement();
            builder.CloseElement();
            #endregion
        }
    }
}
