/*
 * Shows the current date interval as a clickable box that opens a dropdown. The dropdown offers
 * predefined intervals and two free-text date fields for a personalised range. Choosing a
 * predefined interval goes through ChooseInterval, which sets the end to UTC now and moves the
 * start back from it. Typing a date switches the mode to personalised and stores the parsed value.
 * The mode in _currentERangeDate decides whether reading StartDate or EndDate recomputes the range
 * from the clock. Each recomputation raises OnEndDateChanged, and also OnStartDateChanged for
 * intervals that set a start.
 */
using Allanor.WaveManager.Shared.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System.Globalization;

namespace Allanor.WaveManager.Client.Components.SharedComponents
{
    public class RangeDateSelectorComponent : ComponentBase
    {
        [Inject] IJSRuntime JSRuntime { get; set; } = default!;
        [Inject] private IStringLocalizer<RangeDateSelectorComponent> _localize { get; set; } = default!;

        /// <summary>
        /// Backing values. In a predefined mode they are overwritten from the clock whenever the
        /// public properties are read.
        /// </summary>
        DateTime? _startDate = null;
        DateTime? _endDate = null;

        public DateTime? StartDate
        {
            // Reading has side effects in a predefined mode: the getter calls ChooseInterval,
            // which moves the window to now and fires the change callbacks. Two reads a minute
            // apart therefore return different starts.
            get
            {
                // A personalised range keeps its typed dates.
                if (_currentERangeDate != ERangeDate.personnalised)
                    ChooseInterval(_currentERangeDate);
                return _startDate;
            }
            set
            {
                // Unlike EndDate's setter, assigning here notifies the parent. ChooseInterval
                // relies on this to report each new start.
                this._startDate = value;
                OnStartDateChanged.InvokeAsync(value);
            }
        }
        public DateTime? EndDate 
        { 
            get
            {
                if (_currentERangeDate != ERangeDate.personnalised)
                    ChooseInterval(_currentERangeDate);
                return _endDate;
            } 
            set
            {
                // Assigning EndDate raises no callback and does not change the mode.
                this._endDate = value;
            }
        }
        /// <summary>
        /// Initial mode. OnInitialized computes the half-hour window from it, so both dates and the
        /// description are set before the first render.
        /// </summary>
        ERangeDate _currentERangeDate = ERangeDate.lasthalfhour;

        [Parameter] public EventCallback<DateTime?> OnStartDateChanged { get; set; }
        [Parameter] public EventCallback<DateTime?> OnEndDateChanged { get; set; }

        bool _isDateSelectionOpen { get; set; } = false;
        /// <summary>
        /// Set by any focusin inside the menu and cleared at the start of each focusout handler.
        /// </summary>
        bool _isFocusInDateSelection { get; set; } = false;
        string _chosenIntervalDescription { get; set; } = default! ;
        protected override void OnInitialized()
        {
            ChooseInterval(_currentERangeDate);
            base.OnInitialized();
        }

        void OpenDateSelect()
        {
            _isDateSelectionOpen = !_isDateSelectionOpen;
        }

        /// <summary>
        /// Focus moving from one box or button of the menu to another also raises focusout, then
        /// focusin on the new one; the menu closes only when no focusin follows, as focus left it.
        /// </summary>
        async Task CloseDateSelectOnFocusOutAsync()
        {
            _isFocusInDateSelection = false;
            // Yielding lets a focusin that follows this focusout run and set the flag back to true
            // before it is tested.
            await Task.Yield();
            if (!_isFocusInDateSelection)
                _isDateSelectionOpen = false;
        }

        void SetPersonnalisedDate(ChangeEventArgs e, string dateType)
        {
            // Captured before the mode is overwritten, so only the first typed date after a
            // predefined interval resets the end.
            var wasPersonnalised = _currentERangeDate == ERangeDate.personnalised;
            _currentERangeDate = ERangeDate.personnalised;
            var date = (DateTime?)null;
            // Parsed with the current culture. An empty or unparsable value leaves date null, and
            // that null is still stored and sent to the parent.
            if (DateTime.TryParse(e.Value!.ToString(), CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime tempDate))
                date = tempDate;

            if (dateType == "start")
            {
                _startDate = date;
                // Choosing the first typed start sets the end to the current local time.
                if (!wasPersonnalised)
                {
                    _endDate = DateTime.Now;
                    OnEndDateChanged.InvokeAsync(_endDate);
                }
                OnStartDateChanged.InvokeAsync(date);
            }
            else
            {
                _endDate = date;
                OnEndDateChanged.InvokeAsync(date);
            }

            // The box text changes only for a parsed date, so clearing a field keeps the previous
            // description. For example, typing a start while in a predefined mode shows that start
            // followed by the current local time.
            if (date.HasValue)
            {
                _chosenIntervalDescription = $"{_startDate} - {_endDate}";
            }

            StateHasChanged();
        }

        void ChooseInterval(ERangeDate rangeDate)
        {
            // The end is UTC now here for every mode, including all, so the null-conditional calls
            // below always have a value.
            _endDate = DateTime.UtcNow;
            OnEndDateChanged.InvokeAsync(_endDate);
            // The stored description is the raw GetDescription text, while the buttons show the
            // same text through the localizer.
            if (rangeDate != ERangeDate.personnalised)
                _chosenIntervalDescription = rangeDate.GetDescription();
            _currentERangeDate = rangeDate;

            // Each case assigns through the StartDate setter so the parent is told. Example:
            // choosing lasthour when the end is 14:00 UTC gives a start of 13:00. Today subtracts
            // 24 hours rather than going back to midnight. For all, the start keeps whatever it
            // held before.
            switch (rangeDate)
            {
                case ERangeDate.lasthalfhour:
                    StartDate = _endDate?.AddMinutes(-30);
                    break;
                case ERangeDate.lasthour:
                    StartDate = _endDate?.AddHours(-1);
                    break;
                case ERangeDate.lasttreehours:
                    StartDate = _endDate?.AddHours(-3);
                    break;
                case ERangeDate.lastsixhours:
                    StartDate = _endDate?.AddHours(-6);
                    break;
                case ERangeDate.lasttwelvehours:
                    StartDate = _endDate?.AddHours(-12);
                    break;
                case ERangeDate.today:
                    StartDate = _endDate?.AddHours(-24);
                    break;
                case ERangeDate.all:
                    break;
            }
      
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "form-control d-flex align-items-center");
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenDateSelect));
            builder.AddAttribute(3, "style", "width:400px;");
            builder.AddContent(4, _chosenIntervalDescription);
            builder.AddMarkupContent(5, "\r\n    ");
            builder.OpenElement(6, "i");
            builder.AddAttribute(7, "class", $"fas fa-caret-{(_isDateSelectionOpen ? "up" : "down")} ms-auto");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(8, "\r\n");

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "dropdown-dateSelector dropdown-menu dropdown-menu-lg p-2 " + (_isDateSelectionOpen ? "show" : ""));
            // Focus leaving the menu closes it; focus moving inside it keeps it open.
            builder.AddAttribute(11, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, CloseDateSelectOnFocusOutAsync));
            // Marks focus as back inside the menu, which stops a pending close started by the
            // focusout handler.
            builder.AddAttribute(44, "onfocusin", EventCallback.Factory.Create<FocusEventArgs>(this, () => _isFocusInDateSelection = true));

            builder.OpenElement(12, "div");
            builder.OpenElement(13, "i");
            builder.AddAttribute(14, "style", "font-weight:bold");
            builder.AddContent(15, _localize["Predefined interval"].Value);
            builder.CloseElement();
            builder.CloseElement();

            // Renders one button per enum value except personnalised, which is entered through the
            // text fields. The foreach variable is fresh on each pass, so each lambda captures its
            // own value.
            foreach (ERangeDate item in Enum.GetValues(typeof(ERangeDate)))
            {
                if (item == ERangeDate.personnalised)
                    continue;

                builder.OpenElement(16, "button");
                builder.AddAttribute(17, "class", "dropdown-item pointer");
                builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChooseInterval(item)));
                builder.OpenElement(19, "div");
                builder.AddContent(20, _localize[item.GetDescription()].Value);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.AddMarkupContent(21, "<div class=\"dropdown-divider\"></div>\r\n    ");

            builder.OpenElement(22, "div");
            builder.OpenElement(23, "i");
            builder.AddAttribute(24, "style", "font-weight:bold");
            builder.AddContent(25, _localize["Personnalised interval"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(26, "\r\n        ");

            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "d-flex flex-column");

            builder.OpenElement(29, "input");
            builder.AddAttribute(30, "class", "form-control");
            builder.AddAttribute(31, "type", "text");
            // A raw JavaScript attribute: the field stays a text box showing the placeholder until
            // it is focused, then becomes a datetime-local picker.
            builder.AddAttribute(32, "onfocus", "(this.type='datetime-local')");
            builder.AddAttribute(33, "placeholder", _localize["Date from..."].Value);
            // Fires once the value is committed, not on each keystroke. The string tells
            // SetPersonnalisedDate which end of the range to set.
            builder.AddAttribute(34, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetPersonnalisedDate(e, "start")));
            builder.CloseElement();

            builder.AddMarkupContent(35, "\r\n            ");

            builder.OpenElement(36, "input");
            builder.AddAttribute(37, "class", "form-control mt-2");
            builder.AddAttribute(38, "type", "text");
            builder.AddAttribute(39, "onfocus", "(this.type='datetime-local')");
            builder.AddAttribute(40, "placeholder", _localize["To..."].Value);
            builder.AddAttribute(41, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetPersonnalisedDate(e, "end")));
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(42, "\r\n\r\n");
            builder.AddMarkupContent(43, "<style>\r\n    .dropdown-dateSelector {\r\n        top: 85% !important;\r\n        left: 20px !important;\r\n    }\r\n</style>");
        }
    }
}
