/*
 * Generic update field rendered as one HTML input whose type comes from InputType; it shows the
 * inherited Value and sends changes to the inherited OnInputChanged handler.
 */
using Microsoft.AspNetCore.Components;

namespace Allanor.WaveManager.Client.Components.UpdateComponents
{
    // Shared component - has no markup but only code

    public class TInputUpdateFieldComponent<TValue> : TBaseUpdateFieldComponent<TValue>
    {
        [Parameter]
        public string InputType { get; set; } = null!;
        [Parameter]
        public int? MinIntInput { get; set; } = null!;
        [Parameter]
        public int? MaxIntInput { get; set; } = null!;


        protected override RenderFragment GetSpecificUpdateRenderFragment()
        {
            return (builder) =>
            {
                builder.OpenElement(0, "input");
                builder.AddAttribute(1, "type", InputType);

                // min and max are written only when set: MinIntInput 1 and MaxIntInput 10 give
                // min="1" max="10", while a null bound leaves that attribute out.
                if (MinIntInput != null)
                    builder.AddAttribute(2, "min", $"{MinIntInput.Value}");

                if (MaxIntInput != null)
                    builder.AddAttribute(3, "max", $"{MaxIntInput.Value}");

                builder.AddAttribute(4, "id", $"inputNewUpdate{InputId}");
                builder.AddAttribute(5, "class", "form-control");
                builder.AddAttribute(6, "disabled", IsDisabled);
                builder.AddAttribute(7, "value", Value);
                builder.AddAttribute(8, "onchange", EventCallback.Factory.Create(this, OnInputChanged));
                builder.CloseElement();
            };
        }
    }
}
