/*
 * Minimal layout that puts the Blazored toast host (bottom right, cleared on navigation) and the
 * Blazored modal host ahead of a login-page div wrapping the page Body.
 */
using Blazored.Modal;
using Blazored.Toast;
using Blazored.Toast.Configuration;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Allanor.WaveManager.Client.Components.SharedComponents
{
    public class NoLayout : LayoutComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<BlazoredToasts>(0);
            builder.AddAttribute(1, "Position", ToastPosition.BottomRight);
            builder.AddAttribute(2, "RemoveToastsOnNavigation", true);
            builder.CloseComponent();
            builder.OpenComponent<BlazoredModal>(3);
            builder.CloseComponent();
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "login-page");
            builder.AddAttribute(6, "style", "min-height: 512.391px;");
            // Body is the page content routed into this layout.
            builder.AddContent(7, Body);
            builder.CloseElement();
        }
    }
}
