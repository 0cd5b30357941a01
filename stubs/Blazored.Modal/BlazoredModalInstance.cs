// stand-in for Blazored.Modal: one shown modal; cascaded to its content, which closes it.
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Blazored.Modal;

/// <summary>
/// This stub has no CancelAsync; the library's modal instance offers it besides CloseAsync.
/// </summary>
public class BlazoredModalInstance : ComponentBase
{
    [Parameter] public ModalReference Reference { get; set; }

    public Task CloseAsync() => CloseAsync(ModalResult.Ok<object>(null));

    public Task CloseAsync(ModalResult modalResult)
    {
        Reference.Close(modalResult);
        return Task.CompletedTask;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Clicking this overlay does nothing in this stub, while the library by default cancels
        // the modal on a background click.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "blazored-modal-overlay");
        builder.AddAttribute(2, "style", "position:fixed;inset:0;z-index:1050;display:flex;align-items:center;justify-content:center;background:rgba(0,0,0,.5)");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "blazored-modal");
        builder.AddAttribute(5, "style", "background:#fff;border-radius:4px;padding:1rem;max-width:95vw;max-height:95vh;overflow:auto");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "blazored-modal-header d-flex");
        builder.OpenElement(8, "h5");
        builder.AddContent(9, Reference.Title);
        builder.CloseElement();
        builder.OpenElement(10, "button");
        builder.AddAttribute(11, "type", "button");
        builder.AddAttribute(12, "class", "close ml-auto");
        builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CloseAsync(ModalResult.Cancel())));
        builder.AddContent(14, "×");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenComponent<CascadingValue<BlazoredModalInstance>>(15);
        builder.AddComponentParameter(16, "Value", this);
        builder.AddComponentParameter(17, "IsFixed", true);
        builder.AddComponentParameter(18, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent(0, Reference.ComponentType);
            content.AddMultipleAttributes(1, Reference.Parameters);
            content.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }
}
