/*
 * Lets the user move a fixed-size window over TotalCount items. First, back, slider, forward and
 * last controls change a start index, and a date field with a button jumps to a start date within
 * given limits. The parent's StartIndex and StartDateTime are copied into private fields on each
 * parameter update, edited locally, then sent back through StartIndexChanged or
 * StartDateTimeChanged. Every move first sets IsDisabled and re-renders so all controls grey out.
 * It then waits 100 ms and notifies the parent without awaiting it.
 */
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System.Globalization;

namespace Allanor.WaveManager.Client.Components.SharedComponents
{
    public class SlidingWindowNavigator : ComponentBase
    {
        /// <summary>
        /// The datetime-local value format, with seconds. The binder below also parses with it, in
        /// invariant culture.
        /// </summary>
        private const string DateTimeBindFormat = "yyyy-MM-ddTHH:mm:ss";
        /// <summary>
        /// Minute precision for the picker's min and max attributes.
        /// </summary>
        private const string DateTimeLimitFormat = "yyyy-MM-ddTHH:mm";
        private const string DoubleChevronLeftMarkup = "<div style=\"white-space:nowrap\"><i class=\"fas fa-chevron-left\"></i>\r\n            <i class=\"fas fa-chevron-left\"></i></div>";
        private const string DoubleChevronRightMarkup = "<div style=\"white-space:nowrap\"><i class=\"fas fa-chevron-right\"></i>\r\n            <i class=\"fas fa-chevron-right\"></i></div>";

        /// <summary>
        /// Styles the slider track and thumb black when enabled and gray when disabled, for WebKit
        /// and Firefox. It is emitted after the controls at the end of BuildRenderTree.
        /// </summary>
        private const string SliderStyle =
            "<style>\r\n" +
            "    /* Base style for custom range input */\r\n" +
            "    .custom-sliding-window-range {\r\n" +
            "        -webkit-appearance: none;\r\n" +
            "        width: 200px;\r\n" +
            "        height: 5px;\r\n" +
            "        background: transparent;\r\n" +
            "        margin: 10px 0;\r\n" +
            "    }\r\n" +
            "\r\n" +
            "    /* Slider track (Bar) style */\r\n" +
            "    .custom-sliding-window-range::-webkit-slider-runnable-track {\r\n" +
            "        width: 100%;\r\n" +
            "        height: 5px;\r\n" +
            "        background: #000; /* Black track when enabled */\r\n" +
            "        border-radius: 2px;\r\n" +
            "    }\r\n" +
            "\r\n" +
            "    /* Thumb (button) style */\r\n" +
            "    .custom-sliding-window-range::-webkit-slider-thumb {\r\n" +
            "        -webkit-appearance: none;\r\n" +
            "        width: 16px;\r\n" +
            "        height: 16px;\r\n" +
            "        background: #000; /* Black thumb when enabled */\r\n" +
            "        border-radius: 50%;\r\n" +
            "        margin-top: -6px;\r\n" +
            "        cursor: pointer;\r\n" +
            "    }\r\n" +
            "\r\n" +
            "    /* Disabled state */\r\n" +
            "    .custom-sliding-window-range:disabled::-webkit-slider-runnable-track {\r\n" +
            "        background: #ccc; /* Gray track when disabled */\r\n" +
            "    }\r\n" +
            "\r\n" +
            "    .custom-sliding-window-range:disabled::-webkit-slider-thumb {\r\n" +
            "        background: #ccc; /* Gray thumb when disabled */\r\n" +
            "        cursor: not-allowed;\r\n" +
            "    }\r\n" +
            "\r\n" +
            "    /* Firefox styles */\r\n" +
            "    .custom-sliding-window-range::-moz-range-track {\r\n" +
            "        width: 100%;\r\n" +
            "        height: 5px;\r\n" +
            "        background: #000;\r\n" +
            "        border-radius: 2px;\r\n" +
            "    }\r\n" +
            "\r\n" +
            "    .custom-sliding-window-range::-moz-range-thumb {\r\n" +
            "        width: 16px;\r\n" +
            "        height: 16px;\r\n" +
            "        background: #000;\r\n" +
            "        border-radius: 50%;\r\n" +
            "        border: none;\r\n" +
            "        cursor: pointer;\r\n" +
            "    }\r\n" +
            "\r\n" +
            "    .custom-sliding-window-range:disabled::-moz-range-track {\r\n" +
            "        background: #ccc;\r\n" +
            "    }\r\n" +
            "\r\n" +
            "    .custom-sliding-window-range:disabled::-moz-range-thumb {\r\n" +
            "        background: #ccc;\r\n" +
            "        cursor: not-allowed;\r\n" +
            "    }\r\n" +
            "</style>";

        private int _endIndex => Math.Min(_startIndex + WindowSize, TotalCount);
        /// <summary>
        /// Controls are disabled when the parent asks, or when the window already covers every
        /// item. For example, WindowSize 50 with TotalCount 50 leaves nothing to slide.
        /// </summary>
        private bool _isDisabled => IsDisabled || (WindowSize >= TotalCount);

        [Inject] IJSRuntime JSRuntime { get; set; } = default!;
        [Inject] private IStringLocalizer<SlidingWindowNavigator> _localize { get; set; } = default!;
        [Inject] private IToastService _toastService { get; set; } = default!;

        /// <summary>
        /// TotalCount and WindowSize define the valid start range. StepSize is both the move per
        /// arrow press and the slider's step.
        /// </summary>
        [Parameter] public int TotalCount { get; set; }
        [Parameter] public int StartIndex { get; set; }
        [Parameter] public DateTime StartDateTime { get; set; }
        [Parameter] public int WindowSize { get; set; }
        [Parameter] public int StepSize { get; set; }
        [Parameter] public bool IsDisabled { get; set; }
        [Parameter] public string? WindowDescription { get; set; }
        /// <summary>
        /// Inclusive bounds that are checked before a date jump and also written to the picker's
        /// min and max.
        /// </summary>
        [Parameter] public DateTime MinimumSlidingDateTime { get; set; }
        [Parameter] public DateTime MaximumSlidingDateTime { get; set; }

        [Parameter] public EventCallback<int> StartIndexChanged { get; set; }
        [Parameter] public EventCallback<DateTime> StartDateTimeChanged { get; set; }

        /// <summary>
        /// Local working copies. OnParametersSet overwrites them from the parameters each time the
        /// parent renders, so a typed date that was not yet submitted is lost then.
        /// </summary>
        private int _startIndex;
        private DateTime _startDateTime;
        protected override void OnParametersSet()
        {
            this._startIndex = StartIndex;
            this._startDateTime = StartDateTime;
        }

        /// <summary>
        /// The highest start that still fits a full window, never below zero. TotalCount 100 with
        /// WindowSize 20 gives 80; TotalCount 10 with WindowSize 20 gives 0.
        /// </summary>
        private int GetMaxStartIndex() => Math.Max(TotalCount - WindowSize, 0);

        private async void OnMoveForwardClicked()
        {
            // Clamped so a step cannot run past the last full window. Start 70, step 20 and max 80
            // give 80, not 90.
            _startIndex = Math.Clamp(_startIndex + StepSize, 0, GetMaxStartIndex());
            // Overwrites the parameter locally. It stays true until the parent supplies parameters
            // again, which blocks further clicks meanwhile.
            IsDisabled = true;
            StateHasChanged();
            // The await returns control, so the render queued by StateHasChanged can show the
            // disabled controls before the parent is notified.
            await Task.Delay(100);
            // The callback's task is discarded, so this method finishes without waiting for the
            // parent's handler.
            _ = StartIndexChanged.InvokeAsync(_startIndex);
        }

        private async Task OnMoveBackwardClicked()
        {
            // Lower clamp: start 10 with step 20 gives 0, not -10.
            _startIndex = Math.Clamp(_startIndex - StepSize, 0, GetMaxStartIndex());
            IsDisabled = true;
            StateHasChanged();
            await Task.Delay(100);
            _ = StartIndexChanged.InvokeAsync(_startIndex);
        }

        private async void OnGoToFirstPageClicked()
        {
            _startIndex = 0;
            IsDisabled = true;
            StateHasChanged();
            await Task.Delay(100);
            _ = StartIndexChanged.InvokeAsync(_startIndex);
        }

        private async void OnGoToLastPageClicked()
        {
            // Jumps to the last full window, using the same bound as the clamps.
            _startIndex = GetMaxStartIndex();
            IsDisabled = true;
            StateHasChanged();
            await Task.Delay(100);
            _ = StartIndexChanged.InvokeAsync(_startIndex);
        }

        private async void OnSliderChanged(ChangeEventArgs e)
        {
            // A value that does not parse as an int is ignored and nothing is sent. A parsed value
            // is clamped the same way as the button moves.
            if (int.TryParse(e.Value?.ToString(), out int value))
            {
                _startIndex = Math.Clamp(value, 0, GetMaxStartIndex());
                IsDisabled = true;
                StateHasChanged();
                await Task.Delay(100);
                _ = StartIndexChanged.InvokeAsync(_startIndex);
            }
        }

        private async Task OnGoToDateTimeClicked()
        {
            // The bounds are inclusive. Outside them an error toast is shown, the controls stay
            // enabled, and the parent is not called.
            if (_startDateTime < MinimumSlidingDateTime || _startDateTime > MaximumSlidingDateTime)
            {
                // The localizer key is the whole composed message, so its text depends on how
                // DateTime formats in the current culture.
                _toastService.ShowError(_localize["Date and time must be between " + MinimumSlidingDateTime + " and " + MaximumSlidingDateTime]);
                return;
            }

            IsDisabled = true;
            StateHasChanged();
            await Task.Delay(100);
            // Only the date is sent; _startIndex is not changed by this method.
            _ = StartDateTimeChanged.InvokeAsync(_startDateTime);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "d-flex flex-row align-items-center gap-2");

            builder.OpenElement(2, "button");
            builder.AddAttribute(3, "type", "button");
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnGoToFirstPageClicked));
            builder.AddAttribute(5, "class", "btn border-0");
            builder.AddAttribute(6, "disabled", _isDisabled);
            builder.AddAttribute(7, "title", _localize["Go to first page"].Value);
            builder.AddMarkupContent(8, DoubleChevronLeftMarkup);
            builder.CloseElement();

            builder.AddMarkupContent(9, "\r\n    ");

            builder.OpenElement(10, "button");
            builder.AddAttribute(11, "type", "button");
            builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnMoveBackwardClicked));
            builder.AddAttribute(13, "class", "btn border-0");
            builder.AddAttribute(14, "disabled", _isDisabled);
            builder.AddAttribute(15, "title", _localize["Go back"].Value);
            builder.AddMarkupContent(16, "<i class=\"fas fa-chevron-left\"></i>");
            builder.CloseElement();

            builder.AddMarkupContent(17, "\r\n\r\n    ");

            builder.OpenElement(18, "input");
            builder.AddAttribute(19, "type", "range");
            builder.AddAttribute(20, "min", "0");
            // Matches GetMaxStartIndex when TotalCount is at least WindowSize. When TotalCount is
            // smaller the value is negative, but _isDisabled is then true, so the slider cannot be
            // used.
            builder.AddAttribute(21, "max", TotalCount - WindowSize);
            builder.AddAttribute(22, "step", StepSize);
            builder.AddAttribute(23, "value", _startIndex);
            // onchange fires when the thumb is released rather than while dragging, so a drag
            // yields one notification.
            builder.AddAttribute(24, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSliderChanged));
            builder.AddAttribute(25, "disabled", _isDisabled);
            builder.AddAttribute(26, "class", "custom-sliding-window-range");
            builder.CloseElement();

            builder.AddMarkupContent(27, "\r\n\r\n    ");

            builder.OpenElement(28, "button");
            builder.AddAttribute(29, "type", "button");
            builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnMoveForwardClicked));
            builder.AddAttribute(31, "class", "btn border-0");
            builder.AddAttribute(32, "disabled", _isDisabled);
            builder.AddAttribute(33, "title", _localize["Go forward"].Value);
            builder.AddMarkupContent(34, "<i class=\"fas fa-chevron-right\"></i>");
            builder.CloseElement();

            builder.AddMarkupContent(35, "\r\n    ");

            builder.OpenElement(36, "button");
            builder.AddAttribute(37, "type", "button");
            builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnGoToLastPageClicked));
            builder.AddAttribute(39, "class", "btn border-0");
            builder.AddAttribute(40, "disabled", _isDisabled);
            builder.AddAttribute(41, "title", _localize["Go to last page"].Value);
            builder.AddMarkupContent(42, DoubleChevronRightMarkup);
            builder.CloseElement();

            builder.AddMarkupContent(43, "\r\n\r\n    ");

            builder.OpenElement(44, "label");
            builder.AddAttribute(45, "class", "text-nowrap my-0 me-2");
            builder.AddAttribute(46, "for", "customStartDatetime");
            builder.AddContent(47, _localize["Start date and time"].Value);
            builder.CloseElement();

            builder.AddMarkupContent(48, "\r\n    ");

            builder.OpenElement(49, "input");
            builder.AddAttribute(50, "disabled", _isDisabled);
            builder.AddAttribute(51, "id", "customStartDatetime");
            builder.AddAttribute(52, "min", MinimumSlidingDateTime.ToString(DateTimeLimitFormat));
            builder.AddAttribute(53, "max", MaximumSlidingDateTime.ToString(DateTimeLimitFormat));
            builder.AddAttribute(54, "class", "form-control");
            builder.AddAttribute(55, "type", "datetime-local");
            // The picker shows _startDateTime in invariant format with seconds, matching the
            // binder's parse format.
            builder.AddAttribute(56, "value", BindConverter.FormatValue(_startDateTime, DateTimeBindFormat, CultureInfo.InvariantCulture));
            // Typing only updates the local copy; nothing reaches the parent until the go-to
            // button is pressed.
            builder.AddAttribute(57, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime value) => _startDateTime = value, _startDateTime, DateTimeBindFormat, CultureInfo.InvariantCulture));
            // Tells the renderer that this binder updates the value attribute, so diffing keeps
            // the DOM value in step with what the user typed.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            builder.AddMarkupContent(58, "\r\n    ");

            builder.OpenElement(59, "button");
            builder.AddAttribute(60, "type", "button");
            builder.AddAttribute(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnGoToDateTimeClicked));
            builder.AddAttribute(62, "class", "btn border-0");
            builder.AddAttribute(63, "disabled", _isDisabled);
            builder.AddAttribute(64, "title", _localize["Go to the specified start date and time"].Value);
            // Reuses the double right-chevron markup of the last-page button.
            builder.AddMarkupContent(65, DoubleChevronRightMarkup);
            builder.CloseElement();

            builder.CloseElement();

            builder.AddMarkupContent(66, "\r\n\r\n");
            builder.AddMarkupContent(67, SliderStyle);
        }
    }
}
