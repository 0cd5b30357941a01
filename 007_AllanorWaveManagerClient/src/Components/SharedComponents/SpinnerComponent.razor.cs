/*
 * Renders a fixed loading indicator: a full-width column holding a spinner element with five rect
 * children. The markup is emitted as one literal block and depends on no parameters or state.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Components.SharedComponents
{
    public class SpinnerComponent : ComponentBase
    {

        #region Injections

        [Inject] private IJSRuntime JSRuntime { get; set; }

        #endregion

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<div class=\"col-md-12\"><div class=\"spinner\"><div class=\"rect1\"></div>\r\n        <div class=\"rect2\"></div>\r\n        <div class=\"rect3\"></div>\r\n        <div class=\"rect4\"></div>\r\n        <div class=\"rect5\"></div></div></div>");
        }
    }
}
