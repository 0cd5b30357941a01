/*
 * Renders a delayed-mode checkbox and a datetime-local input, and reports the chosen schedule to
 * the parent through OnPredictedDateTimeChanged: the date when delayed mode is on, null when it is
 * off. Two private values hold the state: _isDelayed follows the checkbox and disables the date
 * input while false. _predictedDateTime holds the last committed date, written only by the input's
 * change binder. Typing raises the callback at once through the oninput handler, so the parent can
 * be ahead of _predictedDateTime until the input loses focus or commits.
 */
using System.Globalization;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Components.UpdateComponents
{
    public class UpdateDateTimeComponent : ComponentBase
    {
        /// <summary>
        /// Matches the value string a datetime-local input reads and writes, including seconds; it
        /// is used with the invariant culture both to format the value and to parse it back in the
        /// binder.
        /// </summary>
        private const string DATE_TIME_FORMAT = "yyyy-MM-ddTHH:mm:ss";

        [Inject]
        private IStringLocalizer<UpdateDateTimeComponent> _localize { get; set; }

        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// Starts at midnight of the day after the component is created. Only the change binder
        /// replaces it, and it is what gets reported when delayed mode is switched on or typed text
        /// cannot be parsed.
        /// </summary>
        private DateTime _predictedDateTime { get; set; } = DateTime.Today.AddDays(1);

        // Handler to activation changes.
        private bool _isDelayed { get; set; }

        private async Task OnDelayedValueChanged(ChangeEventArgs args)
        {
            // The checkbox change event carries a bool. Switching off reports null rather than the
            // stored date, so the parent keeps no scheduled time.
            _isDelayed = (bool)args.Value;
            await OnPredictedDateTimeChanged.InvokeAsync(_isDelayed ? _predictedDateTime : null);           
        }

        private async Task OnDateTimeValueChanged(ChangeEventArgs args)
        {
            // Runs on every input event, before the binder stores anything; unparsable text, such
            // as an emptied field, falls back to the last stored date.
            if (DateTime.TryParse(args.Value.ToString(), out DateTime newDate))
                await OnPredictedDateTimeChanged.InvokeAsync(newDate);
            else
                await OnPredictedDateTimeChanged.InvokeAsync(_predictedDateTime);
        }

        [Parameter]
        public EventCallback<DateTime?> OnPredictedDateTimeChanged { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Delayed mode checkbox.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-check col-md-6");

            builder.OpenElement(2, "input");
            builder.AddAttribute(3, "type", "checkbox");
            builder.AddAttribute(4, "id", "inputIsDelayedEnabled");
            builder.AddAttribute(5, "checked", _isDelayed);
            builder.AddAttribute(6, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnDelayedValueChanged));
            builder.CloseElement();

            builder.AddMarkupContent(7, "\n    ");

            builder.OpenElement(8, "label");
            builder.AddAttribute(9, "class", "col-form-label");
            builder.AddAttribute(10, "for", "inputIsDelayedEnabled");
            builder.AddContent(11, _localize["Delayed Mode"].Value);
            builder.CloseElement();

            builder.CloseElement();

            builder.AddMarkupContent(12, "\n\n");

            // Date and time label.
            builder.OpenElement(13, "label");
            builder.AddAttribute(14, "for", "inputNewUpdateDateTime");
            builder.AddAttribute(15, "class", "col-form-label col-md-2 mb-0 mb-md-2");
            builder.AddContent(16, _localize["Date and time"].Value);
            builder.CloseElement();

            builder.AddMarkupContent(17, "\n");

            // Date and time input.
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "col-md-4 mb-0 mb-md-2");

            builder.OpenElement(20, "input");
            builder.AddAttribute(21, "type", "datetime-local");
            builder.AddAttribute(22, "id", "inputNewUpdateDateTime");
            builder.AddAttribute(23, "class", "form-control");
            builder.AddAttribute(24, "disabled", !_isDelayed);
            builder.AddAttribute(25, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnDateTimeValueChanged));
            builder.AddAttribute(26, "value", BindConverter.FormatValue(_predictedDateTime, DATE_TIME_FORMAT, CultureInfo.InvariantCulture));
            builder.AddAttribute(27, "onchange", EventCallback.Factory.CreateBinder(this, value => _predictedDateTime = value, _predictedDateTime, DATE_TIME_FORMAT, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
