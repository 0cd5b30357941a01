/*
 * Editable field whose control is a plain input element of type InputType, with optional min and
 * max bounds. It shows Value and forwards each change to the base OnInputChanged.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Allanor.WaveManager.Client.Components.SharedEditableComponents
{
    public class TInputFieldComponent<TValue> : TBaseEditableFieldComponent<TValue>
    {
        [Parameter]
        public string InputType { get; set; }

        [Parameter]
        public int? MinIntInput { get; set; }

        [Parameter]
        public int? MaxIntInput { get; set; }

        protected override RenderFragment GetSpecificEditableRenderFragment()
        {
            // The counter restarts at 0 each time a fragment is built and goes up by one per
            // element or attribute, so the optional bounds shift later numbers. With both min and
            // max set, id gets 4; with neither, id gets 2.
            var __seq = 0;
            return builder =>
            {
                builder.OpenElement(__seq++, "input");
                builder.AddAttribute(__seq++, "type", InputType);

                if (MinIntInput.HasValue)
                    builder.AddAttribute(__seq++, "min", $"{MinIntInput.Value}");

                if (MaxIntInput.HasValue)
                    builder.AddAttribute(__seq++, "max", $"{MaxIntInput.Value}");

                builder.AddAttribute(__seq++, "id", "inputNewEditable" + this.InputId);
                builder.AddAttribute(__seq++, "class", "form-control");
                builder.AddAttribute(__seq++, "disabled", this.IsDisabled || !IsEditionActivated);
                // Value is written into the attribute as it stands. The change handler only
                // reports the new text and does not write it back into Value.
                builder.AddAttribute(__seq++, "value", this.Value);
                builder.AddAttribute(__seq++, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInputChanged));
                builder.CloseElement();
            };
        }
    }
}
