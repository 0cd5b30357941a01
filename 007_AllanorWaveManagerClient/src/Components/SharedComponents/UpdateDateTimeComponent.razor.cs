/*
 * Renders a delayed-mode checkbox and a datetime-local input, and reports the chosen moment to the
 * parent through OnPredictedDateTimeChanged. The input stays disabled until the checkbox is
 * ticked; ticking sends the stored predicted date and unticking sends null. While the user types,
 * each input event sends the parsed value, and the change event commits it to _predictedDateTime
 * through a format binder.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Client.Components.SharedComponents
{
    public class UpdateDateTimeComponent : ComponentBase
    {
        [Inject] private IStringLocalizer<UpdateDateTimeComponent>? _localize { get; set; }
        [Inject] private IJSRuntime JSRuntime { get; set; }

        [Parameter]
        public EventCallback<DateTime?> OnPredictedDateTimeChanged { get; set; }

        /// <summary>
        /// Defaults to midnight at the start of the next day, fixed when the component is created.
        /// </summary>
        private DateTime _predictedDateTime { get; set; } = DateTime.Today.AddDays(1);
        private bool _isDelayed { get; set; }

        private async Task OnDelayedValueChanged(ChangeEventArgs args)
        {
            // Blazor delivers a checkbox change value as a bool, so the cast holds for this input.
            _isDelayed = (bool)args.Value;
            // Null tells the parent that no delayed time applies.
            await OnPredictedDateTimeChanged.InvokeAsync(_isDelayed ? _predictedDateTime : null);

        }
        private async Task OnDateTimeValueChanged(ChangeEventArgs args)
        {
            // An empty or unparsable value, such as a cleared field, reports the last committed
            // _predictedDateTime instead.
            if (DateTime.TryParse(args.Value.ToString(), out DateTime resultDate))
            {
                await OnPredictedDateTimeChanged.InvokeAsync(resultDate);
            }
            else
            {
                await OnPredictedDateTimeChanged.InvokeAsync(_predictedDateTime);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-check col-md-6");
            builder.OpenElement(2, "input");
            builder.AddAttribute(3, "type", "checkbox");
            builder.AddAttribute(4, "id", "inputIsDelayedEnabled");
            builder.AddAttribute(5, "checked", _isDelayed);
            builder.AddAttribute(6, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnDelayedValueChanged));
            builder.CloseElement();
            builder.AddMarkupContent(7, "\r\n    ");
            builder.OpenElement(8, "label");
            builder.AddAttribute(9, "class", "col-form-label");
            builder.AddAttribute(10, "for", "inputIsDelayedEnabled");
            builder.AddContent(11, _localize["Delayed mode"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(12, "\r\n\r\n");
            builder.OpenElement(13, "label");
            builder.AddAttribute(14, "for", "inputNewUpdateDateTime");
            builder.AddAttribute(15, "class", "col-form-label col-md-2 mb-0 mb-md-2");
            builder.AddContent(16, _localize["Date and time"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(17, "\r\n");
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "col-md-4 mb-0 mb-md-2");
            builder.OpenElement(20, "input");
            builder.AddAttribute(21, "type", "datetime-local");
            builder.AddAttribute(22, "id", "inputNewUpdateDateTime");
            builder.AddAttribute(23, "class", "form-control");
            builder.AddAttribute(24, "disabled", !_isDelayed);
            builder.AddAttribute(25, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnDateTimeValueChanged));
            // The format matches what datetime-local accepts, and the invariant culture keeps the
            // separators independent of locale.
            builder.AddAttribute(26, "value", BindConverter.FormatValue(_predictedDateTime, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
            builder.AddAttribute(27, "onchange", EventCallback.Factory.CreateBinder(this, value => _predictedDateTime = value, _predictedDateTime, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
            // Tells the renderer that the onchange binder updates value, so the DOM value and the
            // field stay in step.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
