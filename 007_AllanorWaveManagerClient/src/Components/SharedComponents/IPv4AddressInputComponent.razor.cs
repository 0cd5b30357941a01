/*
 * Renders a text box for an IPv4 address, with an inline error line below it, and checks the
 * address on every keystroke. OnInputChanged writes the text into Value, which raises ValueChanged
 * for two-way binding. It then sets ErrorMessage, whose setter derives HasError and raises
 * ErrorMessageChanged and HasErrorChanged. Both setters act only when the new value differs from
 * the stored one, so re-entering the same text raises nothing. The component also emits its own
 * layout styles.
 */
using System;
using System.Linq.Expressions;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Components.SharedComponents
{
  public class IPv4AddressInputComponent : ComponentBase
  {

    #region Injections
    [Inject] private IJSRuntime _jsRuntime { get; set; }
    [Inject] private IJSRuntime JSRuntime { get; set; }
    #endregion

    private string _errorMessage;
    private bool HasError;

    /// <summary>
    /// A parent setting this parameter goes through the same setter as internal validation, so the
    /// change callbacks fire then too; null and an empty string both mean no error.
    /// </summary>
    [Parameter]
    public string ErrorMessage
    {
      get => _errorMessage;
      set
      {
        if (_errorMessage != value)
        {
          _errorMessage = value;
          HasError = !string.IsNullOrEmpty(value);
          this.ErrorMessageChanged.InvokeAsync(value);
          this.HasErrorChanged.InvokeAsync(this.HasError);
          StateHasChanged(); // Notify Blazor to update the component
        }
      }
    }
    [Parameter] public EventCallback<string> ErrorMessageChanged { get; set; }
    [Parameter] public EventCallback<bool> HasErrorChanged { get; set; }
    [Parameter] public EventCallback<string> OnValueChanged { get; set; }
    /// <summary>
    /// Starts empty rather than null, so the box renders blank before any value is bound.
    /// </summary>
    private string val = "";
    [Parameter]
    public string Value
    {
      get
      {
        return val;
      }
      set
      {
        if (val != value)
        {
          val = value;
          if (ValueChanged.HasDelegate)
          {
            ValueChanged.InvokeAsync(val);
          }
        }
      }
    }
    [Parameter] public string CssClass { get; set; }
    [Parameter] public string CssId { get; set; }
    [Parameter] public EventCallback<string> ValueChanged { get; set; }
    [Parameter] public EventCallback<ChangeEventArgs> OnChange { get; set; }
    [Parameter] public Expression<Func<string>> ValueExpression { get; set; }
    [Parameter] public EventCallback<FocusEventArgs> OnBlur { get; set; }
    [Parameter] public bool IsDisabled { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
      builder.OpenElement(0, "div");
      builder.AddAttribute(1, "class", "form-group");
      builder.OpenElement(2, "div");
      builder.AddAttribute(3, "class", "input-container");
      builder.OpenElement(4, "input");
      builder.AddAttribute(5, "type", "text");
      // Added without a value, so it renders as a bare attribute on the input.
      builder.AddAttribute(6, "ip-mask");
      builder.AddAttribute(7, "id", CssId);
      builder.AddAttribute(8, "class", CssClass);
      builder.AddAttribute(9, "value", Value);
      builder.AddAttribute(10, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInputChanged));
      builder.AddAttribute(11, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, OnBlur));
      // Blazor omits a boolean attribute whose value is false, so the box stays enabled unless
      // IsDisabled is true.
      builder.AddAttribute(12, "disabled", IsDisabled);
      builder.CloseElement();
      builder.AddMarkupContent(13, "\r\n        ");
      builder.OpenElement(14, "div");
      builder.AddAttribute(15, "class", "error-message");
      if (!string.IsNullOrEmpty(ErrorMessage))
      {
        builder.OpenElement(16, "span");
        builder.AddAttribute(17, "style", "color: red;");
        builder.AddContent(18, ErrorMessage);
        builder.CloseElement();
      }
      builder.CloseElement();
      builder.CloseElement();
      builder.CloseElement();
      builder.AddMarkupContent(19, "\r\n\r\n");
      builder.AddMarkupContent(20, "<style>\r\n    .form-group {\r\n        display: flex;\r\n        flex-direction: column;\r\n    }\r\n\r\n    .input-container {\r\n        display: flex;\r\n        flex-direction: column;\r\n        align-items: flex-start;\r\n    }\r\n\r\n    .error-message {\r\n        /* margin-top: 0.5em; /* Ajustez cette valeur selon vos besoins */\r\n        margin-bottom: -0.4em;\r\n        height: 0em;\r\n    }\r\n</style>");
    }

    public void OnInputChanged(ChangeEventArgs args)
    {
      string newValue = args.Value.ToString();
      // Propagate the new value with two-way binding
      this.Value = newValue;

      if (!IsValidIPAddress(newValue) || newValue.EndsWith(".0") || newValue.EndsWith(".255"))
      {
        ErrorMessage = "Invalid IP address";
      }
      else
      {
        ErrorMessage = string.Empty;
      }

      // Propagate the new value with the OnChange EventCallback
      if (OnChange.HasDelegate)
      {
        OnChange.InvokeAsync(args);
      }
      StateHasChanged(); // Notify Blazor to update the component
    }

    /// <summary>
    /// Requires exactly four dot-separated parts, each parsing as an integer from 0 to 255;
    /// "1.2.3." splits into four parts with an empty last one, which fails the parse.
    /// </summary>
    private bool IsValidIPAddress(string ipAddress)
    {
      if (string.IsNullOrWhiteSpace(ipAddress))
      {
        return false;
      }

      string[] parts = ipAddress.Split('.');
      if (parts.Length != 4)
      {
        return false;
      }

      foreach (string part in parts)
      {
        if (!int.TryParse(part, out int number) || number < 0 || number > 255)
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Going through the property raises the change callbacks only if a message was set; HasError
    /// is then forced false either way.
    /// </summary>
    public void ClearErrorMessage()
    {
      ErrorMessage = string.Empty;
      HasError = false;
      StateHasChanged(); // Notify Blazor to update the component
    }
  }
}
