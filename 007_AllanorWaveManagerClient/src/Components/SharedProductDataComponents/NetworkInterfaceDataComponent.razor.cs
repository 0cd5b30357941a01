/*
 * Renders the edit form for one network interface inside a single form-row div: label, state,
 * protocol, an optional increment box, then IPv4 and IPv6 addresses, mask, prefix length and
 * gateways. Each field reads from Data and writes back into it through its value callback. In
 * selection mode, a flag on Data records whether each field is picked. Two helpers keep those
 * flags consistent: changing the protocol re-derives the address and gateway flags, and picking
 * any address-type field forces the protocol to Static and picks the protocol field too. Address
 * inputs are disabled unless Data reports the static protocol as selected.
 */
using Allanor.WaveManager.Client.Components.SharedEditableComponents;
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Components.SharedProductDataComponents.ViewModels;
using Allanor.WaveManager.Client.Tools;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System;
using System.Linq.Expressions;

namespace Allanor.WaveManager.Client.Components.SharedProductDataComponents
{
  /// <summary>
  /// Network interface data component
  /// </summary>
  public class NetworkInterfaceDataComponent : BaseProductItemDataComponent
  {
    /// <summary>
    /// Must be non-null, since every field reads it while rendering; all edits and selection flags
    /// are written straight into this object.
    /// </summary>
    [Parameter] public NetworkInterfaceDataVM Data { get; set; }
    [Inject] private IStringLocalizer<NetworkInterfaceDataComponent> _localize { get; set; }


    /*************/
    /*** OTHER ***/
    /*************/
    private void HandleIPModeChanges()
    {
      // Outside edit mode all four flags become true. In edit mode they all equal
      // IsStaticProtocolSelected && IsIPModeFieldSelected. With a static protocol and the protocol
      // field picked, they are all true; unpicking the protocol field or choosing a non-static
      // protocol clears them all. IPv4 and IPv6 always receive the same value.
      Data.AreIPv6AddressFieldsSelected = !IsEditionActivated || (Data.IsStaticProtocolSelected && Data.IsIPModeFieldSelected);
      Data.AreIPv4AddressFieldsSelected = !IsEditionActivated || (Data.IsStaticProtocolSelected && Data.IsIPModeFieldSelected);

      Data.IsIPv6GatewayFieldSelected = !IsEditionActivated || (Data.IsStaticProtocolSelected && Data.IsIPModeFieldSelected);
      Data.IsIPv4GatewayFieldSelected = !IsEditionActivated || (Data.IsStaticProtocolSelected && Data.IsIPModeFieldSelected);
    }

    private void HandleStaticSettingChanges(bool isSelected)
    {
      // Runs when any address, mask, prefix or gateway checkbox changes. Picking one sets the
      // protocol to Static and picks the protocol field, so a chosen static setting carries its
      // protocol along. Unpicking changes nothing else. StateHasChanged requests a re-render so
      // the protocol select shows the new values.
      if (isSelected)
      {
        Data.IPMode = EIPMode.Static;
        Data.IsIPModeFieldSelected = true;
        StateHasChanged();
      }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
      builder.OpenElement(0, "div");
      builder.AddAttribute(1, "class", "form-row m-2");

      // Label
      builder.OpenComponent<TInputFieldComponent<string>>(2);
      builder.AddComponentParameter(3, "InputType", "text");
      builder.AddComponentParameter(4, "InputId", "NetworkInterfaceLabel");
      builder.AddComponentParameter(5, "InputLabel", "Network description");
      builder.AddComponentParameter(6, "IsSelectionActivated", IsSelectionActivated);
      // The checkbox state is read from Data and written back by the callback below, so the flag
      // on Data is what survives re-renders.
      builder.AddComponentParameter(7, "IsSelected", Data.IsLabelFieldSelected);
      builder.AddComponentParameter(8, "OnSelectionChanged", EventCallback.Factory.Create<bool>(this, isSelected =>
      {
        Data.IsLabelFieldSelected = isSelected;
      }));
      builder.AddComponentParameter(9, "IsEditionActivated", IsEditionActivated);
      builder.AddComponentParameter(10, "Value", Data.Label);
      builder.AddComponentParameter(11, "OnValueChanged", EventCallback.Factory.Create<object>(this, value =>
      {
        Data.Label = value.ToString();
      }));
      builder.CloseComponent();
      builder.AddMarkupContent(12, "\r\n\r\n    ");

      // State
      builder.OpenComponent<TSelectFieldComponent<EState?>>(13);
      builder.AddComponentParameter(14, "InputId", "NetworkInterfaceState");
      builder.AddComponentParameter(15, "InputLabel", "State");
      builder.AddComponentParameter(16, "IsSelectionActivated", IsSelectionActivated);
      builder.AddComponentParameter(17, "IsSelected", Data.IsStateFieldSelected);
      builder.AddComponentParameter(18, "OnSelectionChanged", EventCallback.Factory.Create<bool>(this, isSelected =>
      {
        Data.IsStateFieldSelected = isSelected;
      }));
      builder.AddComponentParameter(19, "IsEditionActivated", IsEditionActivated);
      builder.AddComponentParameter(20, "Value", Data.State);
      builder.AddComponentParameter(21, "OnValueChanged", EventCallback.Factory.Create<object>(this, value =>
      {
        // The select reports its choice as an object, and its text is parsed back to EState. If
        // parsing fails, TryParse leaves state at default(EState), and that value is stored.
        Enum.TryParse<EState>(value.ToString(), out var state);
        Data.State = state;
      }));
      builder.AddComponentParameter(22, "ChildContent", (RenderFragment)(optionsBuilder =>
      {
        // A hidden, disabled empty option displays as a blank choice when State has no value,
        // without being pickable itself.
        optionsBuilder.AddMarkupContent(23, "<option value disabled selected hidden></option>");
        // Every EState member gets an option, including its zero value, labelled by its
        // description. The loop reuses sequence numbers 24 to 26 for each option.
        foreach (EState state in Enum.GetValues(typeof(EState)))
        {
          optionsBuilder.OpenElement(24, "option");
          optionsBuilder.AddAttribute(25, "value", state);
          optionsBuilder.AddContent(26, state.GetDescription());
          optionsBuilder.CloseElement();
        }
      }));
      builder.CloseComponent();
      builder.AddMarkupContent(27, "\r\n\r\n    ");

      // Protocol
      builder.OpenComponent<TSelectFieldComponent<EIPMode?>>(28);
      builder.AddComponentParameter(29, "InputId", "NetworkInterfaceIpMode");
      builder.AddComponentParameter(30, "InputLabel", "Protocol");
      builder.AddComponentParameter(31, "IsSelectionActivated", IsSelectionActivated);
      builder.AddComponentParameter(32, "IsSelected", Data.IsIPModeFieldSelected);
      builder.AddComponentParameter(33, "OnSelectionChanged", EventCallback.Factory.Create<bool>(this, isSelected =>
      {
        // Toggling the protocol checkbox cascades to the address and gateway checkboxes through
        // HandleIPModeChanges.
        Data.IsIPModeFieldSelected = isSelected;
        HandleIPModeChanges();
      }));
      builder.AddComponentParameter(34, "IsEditionActivated", IsEditionActivated);
      builder.AddComponentParameter(35, "Value", Data.IPMode);
      builder.AddComponentParameter(36, "OnValueChanged", EventCallback.Factory.Create<object>(this, value =>
      {
        // Uses the same parse-back as State, so a failed parse stores default(EIPMode), which the
        // option list below never offers. The address flags are then re-derived for the new
        // protocol.
        Enum.TryParse<EIPMode>(value.ToString(), out var ipMode);
        Data.IPMode = ipMode;
        HandleIPModeChanges();
      }));
      builder.AddComponentParameter(37, "ChildContent", (RenderFragment)(optionsBuilder =>
      {
        optionsBuilder.AddMarkupContent(38, "<option value disabled selected hidden></option>");
        foreach (EIPMode ipMode in Enum.GetValues(typeof(EIPMode)))
        {
          // The zero-valued EIPMode member is left out of the choices, so only explicit protocols
          // can be picked.
          if (ipMode != default(EIPMode))
          {
            optionsBuilder.OpenElement(39, "option");
            optionsBuilder.AddAttribute(40, "value", ipMode);
            optionsBuilder.AddContent(41, ipMode.GetDescription());
            optionsBuilder.CloseElement();
          }
        }
      }));
      builder.CloseComponent();

      // Increment
      if (IsSelectionActivated && IsIncrementActivated)
      {
        builder.OpenElement(42, "label");
        builder.AddAttribute(43, "for", "inputNewNetworkIncrement");
        builder.AddAttribute(44, "class", "col-form-label col-md-2 mb-0 mb-md-2");
        builder.AddContent(45, _localize["Increment"]);
        builder.CloseElement();
        builder.AddMarkupContent(46, "\r\n        ");
        builder.OpenElement(47, "div");
        builder.AddAttribute(48, "class", "col-md-4 mb-0 mb-md-2");
        builder.OpenComponent<InputNumber<int>>(49);
        // min and max pass through as attributes on the number input; the value written to
        // Data.Increment comes straight from ValueChanged.
        builder.AddAttribute(50, "min", "1");
        builder.AddAttribute(51, "max", "250");
        builder.AddAttribute(52, "class", "form-control");
        builder.AddAttribute(53, "id", "inputNewNetworkIncrement");
        // Disabled unless the static protocol is selected, the same as the address fields below.
        builder.AddAttribute(54, "disabled", !Data.IsStaticProtocolSelected);
        builder.AddAttribute(55, "Value", Data.Increment);
        builder.AddAttribute(56, "ValueChanged", EventCallback.Factory.Create<int>(this, value =>
        {
          Data.Increment = value;
        }));
        // InputNumber needs ValueExpression to identify the bound field; it points at
        // Data.Increment to match Value and ValueChanged.
        builder.AddAttribute(57, "ValueExpression", (Expression<Func<int>>)(() => Data.Increment));
        builder.CloseComponent();
        builder.CloseElement();
      }
      else
      {
        // This placeholder has the same width as the increment block: the label takes col-md-2 and
        // the input col-md-4, which is 6 of 12 columns, so the row lays out the same either way.
        builder.AddMarkupContent(58, "<div class=\"col-md-6\"></div>");
      }

      // IPv4 address
      builder.OpenComponent<TInputFieldComponent<string>>(59);
      builder.AddComponentParameter(60, "InputType", "text");
      builder.AddComponentParameter(61, "InputId", "NetworkInterfaceIPv4Address");
      builder.AddComponentParameter(62, "InputLabel", "IPv4 address");
      builder.AddComponentParameter(63, "IsSelectionActivated", IsSelectionActivated);
      // The IPv4 address and IPv4 mask share AreIPv4AddressFieldsSelected, so picking one shows
      // the other as picked after the re-render. The IPv6 address and prefix length share
      // AreIPv6AddressFieldsSelected in the same way.
      builder.AddComponentParameter(64, "IsSelected", Data.AreIPv4AddressFieldsSelected);
      builder.AddComponentParameter(65, "OnSelectionChanged", EventCallback.Factory.Create<bool>(this, isSelected =>
      {
        Data.AreIPv4AddressFieldsSelected = isSelected;
        HandleStaticSettingChanges(isSelected);
      }));
      builder.AddComponentParameter(66, "IsEditionActivated", IsEditionActivated);
      builder.AddComponentParameter(67, "Value", Data.IPv4Address);
      builder.AddComponentParameter(68, "OnValueChanged", EventCallback.Factory.Create<object>(this, value =>
      {
        Data.IPv4Address = value.ToString();
      }));
      // Editable only when Data reports a static protocol; the same rule disables every address,
      // mask, prefix and gateway input.
      builder.AddComponentParameter(69, "IsDisabled", !Data.IsStaticProtocolSelected);
      builder.CloseComponent();
      builder.AddMarkupContent(70, "\r\n\r\n    ");

      // IPv6 address
      builder.OpenComponent<TInputFieldComponent<string>>(71);
      builder.AddComponentParameter(72, "InputType", "text");
      builder.AddComponentParameter(73, "InputId", "NetworkInterfaceIPv6Address");
      builder.AddComponentParameter(74, "InputLabel", "IPv6 address");
      builder.AddComponentParameter(75, "IsSelectionActivated", IsSelectionActivated);
      builder.AddComponentParameter(76, "IsSelected", Data.AreIPv6AddressFieldsSelected);
      builder.AddComponentParameter(77, "OnSelectionChanged", EventCallback.Factory.Create<bool>(this, isSelected =>
      {
        Data.AreIPv6AddressFieldsSelected = isSelected;
        HandleStaticSettingChanges(isSelected);
      }));
      builder.AddComponentParameter(78, "IsEditionActivated", IsEditionActivated);
      builder.AddComponentParameter(79, "Value", Data.IPv6Address);
      builder.AddComponentParameter(80, "OnValueChanged", EventCallback.Factory.Create<object>(this, value =>
      {
        Data.IPv6Address = value.ToString();
      }));
      builder.AddComponentParameter(81, "IsDisabled", !Data.IsStaticProtocolSelected);
      builder.CloseComponent();
      builder.AddMarkupContent(82, "\r\n\r\n    ");

      // IPv4 mask
      builder.OpenComponent<TInputFieldComponent<string>>(83);
      builder.AddComponentParameter(84, "InputType", "text");
      builder.AddComponentParameter(85, "InputId", "NetworkInterfaceIPv4Mask");
      builder.AddComponentParameter(86, "InputLabel", "IPv4 mask");
      builder.AddComponentParameter(87, "IsSelectionActivated", IsSelectionActivated);
      builder.AddComponentParameter(88, "IsSelected", Data.AreIPv4AddressFieldsSelected);
      builder.AddComponentParameter(89, "OnSelectionChanged", EventCallback.Factory.Create<bool>(this, isSelected =>
      {
        Data.AreIPv4AddressFieldsSelected = isSelected;
        HandleStaticSettingChanges(isSelected);
      }));
      builder.AddComponentParameter(90, "IsEditionActivated", IsEditionActivated);
      builder.AddComponentParameter(91, "Value", Data.IPv4Mask);
      builder.AddComponentParameter(92, "OnValueChanged", EventCallback.Factory.Create<object>(this, value =>
      {
        Data.IPv4Mask = value.ToString();
      }));
      builder.AddComponentParameter(93, "IsDisabled", !Data.IsStaticProtocolSelected);
      builder.CloseComponent();
      builder.AddMarkupContent(94, "    \r\n\r\n    ");

      // IPv6 prefix length
      builder.OpenComponent<TInputFieldComponent<int?>>(95);
      builder.AddComponentParameter(96, "InputType", "number");
      builder.AddComponentParameter(97, "InputId", "NetworkInterfaceIPv6PrefixLength");
      builder.AddComponentParameter(98, "InputLabel", "IPv6 prefix length");
      builder.AddComponentParameter(99, "MinIntInput", 0);
      builder.AddComponentParameter(100, "IsSelectionActivated", IsSelectionActivated);
      builder.AddComponentParameter(101, "IsSelected", Data.AreIPv6AddressFieldsSelected);
      builder.AddComponentParameter(102, "OnSelectionChanged", EventCallback.Factory.Create<bool>(this, isSelected =>
      {
        Data.AreIPv6AddressFieldsSelected = isSelected;
        HandleStaticSettingChanges(isSelected);
      }));
      builder.AddComponentParameter(103, "IsEditionActivated", IsEditionActivated);
      builder.AddComponentParameter(104, "Value", Data.IPv6PrefixLength);
      builder.AddComponentParameter(105, "OnValueChanged", EventCallback.Factory.Create<object>(this, value =>
      {
        // Text that does not parse as an int leaves prefixLength at 0, and 0 is stored; a valid
        // number such as 64 is stored as is.
        int.TryParse(value.ToString(), out var prefixLength);
        Data.IPv6PrefixLength = prefixLength;
      }));
      builder.AddComponentParameter(106, "IsDisabled", !Data.IsStaticProtocolSelected);
      builder.CloseComponent();
      builder.AddMarkupContent(107, "\r\n\r\n    ");

      // IPv4 gateway
      builder.OpenComponent<TInputFieldComponent<string>>(108);
      builder.AddComponentParameter(109, "InputType", "text");
      builder.AddComponentParameter(110, "InputId", "NetworkInterfaceIPv4Gateway");
      builder.AddComponentParameter(111, "InputLabel", "IPv4 gateway");
      builder.AddComponentParameter(112, "IsSelectionActivated", IsSelectionActivated);
      // Each gateway has its own flag, unlike address and mask, so the two gateways are picked
      // independently.
      builder.AddComponentParameter(113, "IsSelected", Data.IsIPv4GatewayFieldSelected);
      builder.AddComponentParameter(114, "OnSelectionChanged", EventCallback.Factory.Create<bool>(this, isSelected =>
      {
        Data.IsIPv4GatewayFieldSelected = isSelected;
        HandleStaticSettingChanges(isSelected);
      }));
      builder.AddComponentParameter(115, "IsEditionActivated", IsEditionActivated);
      builder.AddComponentParameter(116, "Value", Data.IPv4Gateway);
      builder.AddComponentParameter(117, "OnValueChanged", EventCallback.Factory.Create<object>(this, value =>
      {
        Data.IPv4Gateway = value.ToString();
      }));
      builder.AddComponentParameter(118, "IsDisabled", !Data.IsStaticProtocolSelected);
      builder.CloseComponent();
      builder.AddMarkupContent(119, "\r\n\r\n    ");

      // IPv6 gateway
      builder.OpenComponent<TInputFieldComponent<string>>(120);
      builder.AddComponentParameter(121, "InputType", "text");
      builder.AddComponentParameter(122, "InputId", "NetworkInterfaceIPv6Gateway");
      builder.AddComponentParameter(123, "InputLabel", "IPv6 gateway");
      builder.AddComponentParameter(124, "IsSelectionActivated", IsSelectionActivated);
      builder.AddComponentParameter(125, "IsSelected", Data.IsIPv6GatewayFieldSelected);
      builder.AddComponentParameter(126, "OnSelectionChanged", EventCallback.Factory.Create<bool>(this, isSelected =>
      {
        Data.IsIPv6GatewayFieldSelected = isSelected;
        HandleStaticSettingChanges(isSelected);
      }));
      builder.AddComponentParameter(127, "IsEditionActivated", IsEditionActivated);
      builder.AddComponentParameter(128, "Value", Data.IPv6Gateway);
      builder.AddComponentParameter(129, "OnValueChanged", EventCallback.Factory.Create<object>(this, value =>
      {
        Data.IPv6Gateway = value.ToString();
      }));
      builder.AddComponentParameter(130, "IsDisabled", !Data.IsStaticProtocolSelected);
      builder.CloseComponent();

      // Closes the form-row div; every component and element opened above must be closed in order
      // for the render tree to be balanced.
      builder.CloseElement();
    }


    [Inject] private IJSRuntime JSRuntime { get; set; }
  }
}
