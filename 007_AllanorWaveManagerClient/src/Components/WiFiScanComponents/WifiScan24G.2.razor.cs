using Blazor.Extensions.Canvas;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Allanor.WaveManager.Client.Components.WifiScanComponents;

public partial class WifiScan24G : ComponentBase
{
    #region Rendering
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", " overflow:scroll ");
        // The canvas is rendered only when the cascaded list exists, so _canvasReference is
        // otherwise null.
        if (Resultat != null)
        {
            builder.OpenComponent<BECanvas>(2);
            // The chart size is fixed here; the wrapper scrolls when the viewport is narrower, and
            // both conversions read these values.
            builder.AddComponentParameter(3, "Width", 1500L);
            builder.AddComponentParameter(4, "Height", 400L);
            builder.AddComponentReferenceCapture(5, reference => _canvasReference = (BECanvas)reference);
            builder.CloseComponent();
        }
        builder.CloseElement();
    }
    #endregion
}
