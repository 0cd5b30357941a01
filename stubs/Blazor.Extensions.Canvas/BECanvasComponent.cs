// stand-in for Blazor.Extensions.Canvas: the canvas component and its base the drawing context binds to.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Blazor.Extensions
{
    public class BECanvasComponent : ComponentBase
    {
        [Parameter] public long Width { get; set; }

        [Parameter] public long Height { get; set; }

        protected internal ElementReference CanvasReference;

        [Inject] internal IJSRuntime JSRuntime { get; set; }
    }
}

namespace Blazor.Extensions.Canvas
{
    public class BECanvas : BECanvasComponent
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "canvas");
            builder.AddAttribute(1, "width", Width);
            builder.AddAttribute(2, "height", Height);
            builder.AddElementReferenceCapture(3, reference => CanvasReference = reference);
            builder.CloseElement();
        }
    }
}
