/*
 * Renders a log search bar built by hand in BuildRenderTree: a keyword text box, two optional date
 * boxes and a search button. While the user edits, the typed values are kept in three private
 * fields. The keyword is stored through a binder and the dates through SetDate. Nothing reaches
 * the parent until the button is clicked. OnSearchClicked then packs the current start date, end
 * date and keyword into one tuple and raises Search. The date boxes are rendered only when
 * DateTimeSearchingIsEnabled is true.
 */
using System;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Components.SearchComponents
{
  public class LogSearchComponent : ComponentBase
  {
    #region Injections and Variables

    [Inject] private IJSRuntime JSRuntime { get; set; }
    [Inject] public IStringLocalizer<LogSearchComponent> _localize { get; set; }
    [Parameter] public bool DateTimeSearchingIsEnabled { get; set; }

    #endregion

    #region Parms

    /// <summary>
    /// Receives (start, end, keyword); a date is null when its box was never set, was emptied or
    /// did not parse.
    /// </summary>
    [Parameter] public EventCallback<Tuple<DateTime?, DateTime?, string>> Search { get; set; }
    [Parameter] public EventCallback RefreshData { get; set; }

    #endregion

    #region Private and Public vars

    /// <summary>
    /// Both bounds start null, so a search before any date is chosen sends null for each.
    /// </summary>
    private DateTime? _startDate = null;
    private DateTime? _endDate = null;
    private string _inputKeyword;

    #endregion

    #region Rendering

    /// <summary>
    /// Sequence numbers are fixed literals so the renderer's diff can match elements across
    /// renders; the date block keeps its own numbers 12 to 24, so toggling
    /// DateTimeSearchingIsEnabled only inserts or removes those two inputs.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
      builder.OpenElement(0, "div");
      builder.AddAttribute(1, "class", "d-flex flex-row align-items-center");
      builder.OpenElement(2, "div");
      builder.AddAttribute(3, "class", "btn-group ms-0  d-inline-block");
      builder.OpenElement(4, "div");
      builder.AddAttribute(5, "class", "input-group");

      builder.OpenElement(6, "input");
      builder.AddAttribute(7, "class", "form-control");
      builder.AddAttribute(8, "type", "text");
      builder.AddAttribute(9, "placeholder", _localize["Search by keywords..."].Value);
      builder.AddAttribute(10, "value", BindConverter.FormatValue(_inputKeyword));
      // The keyword is written on the change event (on blur or Enter), not on each keystroke;
      // SetUpdatesAttributeName tells the renderer that this event writes back the value
      // attribute.
      builder.AddAttribute(11, "onchange", EventCallback.Factory.CreateBinder(this, keyword => _inputKeyword = keyword, _inputKeyword));
      builder.SetUpdatesAttributeName("value");
      builder.CloseElement();

      if (DateTimeSearchingIsEnabled)
      {
        // Starts as a text input so the placeholder is visible; the inline onfocus script turns it
        // into a date picker. Its value is not bound, so the component learns it only through
        // onchange.
        builder.OpenElement(12, "input");
        builder.AddAttribute(13, "class", "form-control");
        builder.AddAttribute(14, "type", "text");
        builder.AddAttribute(15, "onfocus", "(this.type='date')");
        builder.AddAttribute(16, "placeholder", _localize["Date from..."].Value);
        builder.AddAttribute(17, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetDate(e, "start")));
        builder.CloseElement();
        builder.AddMarkupContent(18, "\r\n                ");
        builder.OpenElement(19, "input");
        builder.AddAttribute(20, "class", "form-control");
        builder.AddAttribute(21, "type", "text");
        builder.AddAttribute(22, "onfocus", "(this.type='date')");
        builder.AddAttribute(23, "placeholder", _localize["To..."].Value);
        builder.AddAttribute(24, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetDate(e, "end")));
        builder.CloseElement();
      }

      builder.OpenElement(25, "span");
      builder.AddAttribute(26, "class", "input-group-append");
      builder.OpenElement(27, "button");
      builder.AddAttribute(28, "type", "button");
      builder.AddAttribute(29, "class", "btn btn-sm border-0");
      builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSearchClicked));
      builder.AddMarkupContent(31, "<i class=\"fas fa-search\"></i>");
      builder.CloseElement();
      builder.CloseElement();

      builder.CloseElement();
      builder.CloseElement();
      builder.CloseElement();
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Parses the box's text with the current culture; empty or unparseable text yields null and so
    /// clears that bound. Any dateType other than "start" writes the end date.
    /// </summary>
    public void SetDate(ChangeEventArgs e, string dateType)
    {
      DateTime? mycurrentDate = null;

      if (DateTime.TryParse(e.Value.ToString(), System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.None, out DateTime parsedDate))
        mycurrentDate = parsedDate;

      if (dateType == "start")
        _startDate = mycurrentDate;
      else
        _endDate = mycurrentDate;
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// The Search callback is started without being awaited, so this handler returns before the
    /// parent's handler completes.
    /// </summary>
    private void OnSearchClicked()
    {
      Search.InvokeAsync(new Tuple<DateTime?, DateTime?, string>(_startDate, _endDate, this._inputKeyword));
    }
    #endregion
  }
}
