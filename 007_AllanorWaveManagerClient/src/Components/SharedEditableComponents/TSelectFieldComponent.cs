/*
 * Editable field whose control is a select element. The options come from ChildContent supplied by
 * the parent. A change goes through the base OnInputChanged, which marks the field selected and
 * reports the chosen value.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Allanor.WaveManager.Client.Components.SharedEditableComponents
{
    public class TSelectFieldComponent<TValue> : TBaseEditableFieldComponent<TValue>
    {
        protected override RenderFragment GetSpecificEditableRenderFragment()
        {
            return (builder) =>
            {
                builder.OpenElement(0, "select");
                builder.AddAttribute(1, "id", "inputNewEditable" + this.InputId);
                builder.AddAttribute(2, "class", "form-select");
                builder.AddAttribute(3, "disabled", this.IsDisabled || !IsEditionActivated);
                builder.AddAttribute(4, "value", this.Value);
                builder.AddAttribute(5, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInputChanged));
                // With no ChildContent, the select renders with no options.
                if (ChildContent != null)
                {
                    builder.AddContent(6, ChildContent);
                }
                builder.CloseElement();
            };
        }
    }
}
