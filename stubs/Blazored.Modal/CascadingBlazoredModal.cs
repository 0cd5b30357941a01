// stand-in for Blazored.Modal: wraps the app and renders the modals shown after its content.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Blazored.Modal;

public class CascadingBlazoredModal : ComponentBase
{
    [Parameter] public RenderFragment ChildContent { get; set; }

    // Only the automatic size and the middle position exist here; both are what the frame
    // of BlazoredModalInstance draws.
    [Parameter] public ModalSize? Size { get; set; }

    [Parameter] public ModalPosition? Position { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Cascaded so BlazoredModal hosts placed in layouts below know this one renders the modals.
        builder.OpenComponent<CascadingValue<CascadingBlazoredModal>>(0);
        builder.AddComponentParameter(1, "Value", this);
        builder.AddComponentParameter(2, "IsFixed", true);
        builder.AddComponentParameter(3, "ChildContent", ChildContent);
        builder.CloseComponent();
        builder.OpenComponent<BlazoredModal>(4);
        builder.CloseComponent();
    }
}
