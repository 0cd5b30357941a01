/*
 * Shows a 40px round swatch that wraps a hidden native color input, so clicking the swatch opens
 * the browser's picker. Each input event updates Color and the swatch and raises ColorChanged for
 * two-way binding. The change event that ends the picking raises OnChange.
 */
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Components;

namespace Allanor.WaveManager.Client.Components.SharedComponents
{
    public class ColorPickerComponent : ComponentBase
    {
        [Parameter]
        public string Color { get; set; } = null!;

        [Parameter]
        public EventCallback<string> ColorChanged { get; set; }

        [Parameter]
        public string Class { get; set; } = null!;


        [Parameter]
        public string? Id { get; set; } = null!;

        [Parameter]
        public EventCallback OnChange { get; set; }

        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// Keeps Color and the swatch colour in step and passes the new value to the binding
        /// parent.
        /// </summary>
        private void OnColorChanged(ChangeEventArgs args)
        {
            Color = args.Value.ToString();
            _backgroundColor = Color;
            ColorChanged.InvokeAsync(Color);
        }

        protected override void OnInitialized()
        {
            // A null Color falls back to a fixed swatch colour.
            if (Color == null)
                _backgroundColor = "#000002";
            else
                _backgroundColor = Color;

            base.OnInitialized();
        }

        /// <summary>
        /// Repeats the same mapping whenever the parent passes parameters, so the swatch follows a
        /// Color changed from outside.
        /// </summary>
        protected override void OnParametersSet()
        {
            if (Color == null)
                _backgroundColor = "#000002";
            else
                _backgroundColor = Color;

            base.OnParametersSet();
        }

        private string _backgroundColor { get; set; }
        /// <summary>
        /// Passes on the committed choice when the input's change event fires.
        /// </summary>
        void SaveWaitingForConnectionColor()
        {
            OnChange.InvokeAsync(new object());
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "label");
            builder.AddAttribute(1, "style", "width:40px;height:40px;background-color:" + _backgroundColor + ";border-radius:50px");
            builder.AddAttribute(2, "id", Id);
            builder.AddAttribute(3, "class", "m-0 shadow-sm " + Class);
            builder.OpenElement(4, "input");
            builder.AddAttribute(5, "type", "color");
            builder.AddAttribute(6, "value", Color);
            // The input is hidden rather than removed, so a click on the wrapping label still
            // opens it.
            builder.AddAttribute(7, "style", "visibility:hidden;");
            builder.AddAttribute(8, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnColorChanged));
            builder.AddAttribute(9, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SaveWaitingForConnectionColor));
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
