/*
 * Renders one row of six fields for the WirelessElementDataVM passed in as Data: dropdowns for
 * state, band, WiFi mode and channel width, then number inputs for primary channel and maximal
 * transmit power. Each field gets the inherited selection and edition flags plus its own selection
 * flag from Data. Callbacks write toggles and parsed values back into Data. Dropdown options are
 * generated from enum values on every render, and each list starts with a hidden empty option.
 * Labels here are literal strings passed without localization.
 */
using Allanor.WaveManager.Client.Components.SharedEditableComponents;
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Client.Components.SharedProductDataComponents.ViewModels;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Components.SharedProductDataComponents
{
    public class WirelessElementDataComponent : BaseProductItemDataComponent
    {
        [Parameter] public WirelessElementDataVM Data { get; set; }

        [Inject] private IStringLocalizer<WirelessElementDataComponent> _localize { get; set; }

        [Inject] private IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// Sequence numbers are literals in source order; the option loops reuse their numbers on
        /// each iteration, which Blazor accepts for repeated content.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-row m-2");

            // The select is typed on a nullable enum so that a null State means nothing has been
            // chosen yet.
            builder.OpenComponent<TSelectFieldComponent<EState?>>(2);
            builder.AddAttribute(3, "InputId", "WirelessElementState");
            builder.AddAttribute(4, "InputLabel", "State");
            builder.AddAttribute(5, "IsSelectionActivated", IsSelectionActivated);
            builder.AddAttribute(6, "IsSelected", Data.IsStateFieldSelected);
            builder.AddAttribute(7, "OnSelectionChanged", EventCallback.Factory.Create<bool>(this, isSelected => { Data.IsStateFieldSelected = isSelected; }));
            builder.AddAttribute(8, "IsEditionActivated", IsEditionActivated);
            builder.AddAttribute(9, "Value", Data.State);
            // If Enum.TryParse fails, it leaves state at default(EState), and that default is
            // stored rather than null; for example, an empty string stores the enum's zero member.
            builder.AddAttribute(10, "OnValueChanged", EventCallback.Factory.Create<object>(this, value =>
            {
                Enum.TryParse(value.ToString(), out EState state);
                Data.State = state;
            }));
            // The options are passed as ChildContent, so the select component renders them inside
            // its own element.
            builder.AddAttribute(11, "ChildContent", (RenderFragment)(optionsBuilder =>
            {
                // This disabled, hidden, empty option is what the select shows while the value is
                // null; it cannot be picked from the list.
                optionsBuilder.AddMarkupContent(12, "<option value disabled selected hidden></option>");
                // The state list includes every EState member, including the default one. The
                // other three dropdowns in this row skip their default member.
                foreach (EState state in Enum.GetValues(typeof(EState)))
                {
                    optionsBuilder.OpenElement(13, "option");
                    // The option value is the enum member itself, which renders as its name; that
                    // name is the text Enum.TryParse reads back in OnValueChanged.
                    optionsBuilder.AddAttribute(14, "value", state);
                    // The visible text comes from GetDescription and not from the member name, so
                    // the label and the submitted value can differ.
                    optionsBuilder.AddContent(15, state.GetDescription());
                    optionsBuilder.CloseElement();
                }
            }));
            builder.CloseComponent();

            builder.AddMarkupContent(16, "\r\n\r\n    ");

            builder.OpenComponent<TSelectFieldComponent<EBand?>>(17);
            builder.AddAttribute(18, "InputId", "WirelessElementBand");
            builder.AddAttribute(19, "InputLabel", "Band");
            builder.AddAttribute(20, "IsSelectionActivated", IsSelectionActivated);
            builder.AddAttribute(21, "IsSelected", Data.IsBandFieldSelected);
            builder.AddAttribute(22, "OnSelectionChanged", EventCallback.Factory.Create<bool>(this, isSelected => { Data.IsBandFieldSelected = isSelected; }));
            builder.AddAttribute(23, "IsEditionActivated", IsEditionActivated);
            builder.AddAttribute(24, "Value", Data.Band);
            // A failed parse stores default(EBand), the same member that the options below leave
            // out.
            builder.AddAttribute(25, "OnValueChanged", EventCallback.Factory.Create<object>(this, value =>
            {
                Enum.TryParse(value.ToString(), out EBand band);
                Data.Band = band;
            }));
            builder.AddAttribute(26, "ChildContent", (RenderFragment)(optionsBuilder =>
            {
                optionsBuilder.AddMarkupContent(27, "<option value disabled selected hidden></option>");
                foreach (EBand band in Enum.GetValues(typeof(EBand)))
                {
                    // The zero member of EBand is never offered, so a user can only pick a
                    // non-default band.
                    if (band != default(EBand))
                    {
                        optionsBuilder.OpenElement(28, "option");
                        optionsBuilder.AddAttribute(29, "value", band);
                        optionsBuilder.AddContent(30, band.GetDescription());
                        optionsBuilder.CloseElement();
                    }
                }
            }));
            builder.CloseComponent();

            builder.AddMarkupContent(31, "\r\n\r\n    ");

            builder.OpenComponent<TSelectFieldComponent<EWiFiMode?>>(32);
            builder.AddAttribute(33, "InputId", "WirelessElementWiFiMode");
            builder.AddAttribute(34, "InputLabel", "WiFi mode");
            builder.AddAttribute(35, "IsSelectionActivated", IsSelectionActivated);
            builder.AddAttribute(36, "IsSelected", Data.IsWiFiModeFieldSelected);
            builder.AddAttribute(37, "OnSelectionChanged", EventCallback.Factory.Create<bool>(this, isSelected => { Data.IsWiFiModeFieldSelected = isSelected; }));
            builder.AddAttribute(38, "IsEditionActivated", IsEditionActivated);
            builder.AddAttribute(39, "Value", Data.WiFiMode);
            // This uses the same parse pattern: unparsable text becomes default(EWiFiMode).
            builder.AddAttribute(40, "OnValueChanged", EventCallback.Factory.Create<object>(this, value =>
            {
                Enum.TryParse(value.ToString(), out EWiFiMode wiFiMode);
                Data.WiFiMode = wiFiMode;
            }));
            builder.AddAttribute(41, "ChildContent", (RenderFragment)(optionsBuilder =>
            {
                optionsBuilder.AddMarkupContent(42, "<option value disabled selected hidden></option>");
                foreach (EWiFiMode wiFiMode in Enum.GetValues(typeof(EWiFiMode)))
                {
                    // The default WiFi mode is filtered out of the choices, just as for band and
                    // channel width.
                    if (wiFiMode != default(EWiFiMode))
                    {
                        optionsBuilder.OpenElement(43, "option");
                        optionsBuilder.AddAttribute(44, "value", wiFiMode);
                        optionsBuilder.AddContent(45, wiFiMode.GetDescription());
                        optionsBuilder.CloseElement();
                    }
                }
            }));
            builder.CloseComponent();

            builder.AddMarkupContent(46, "\r\n\r\n    ");

            builder.OpenComponent<TSelectFieldComponent<EChannelWidth?>>(47);
            builder.AddAttribute(48, "InputId", "WirelessElementChannelWidth");
            builder.AddAttribute(49, "InputLabel", "Channel width");
            builder.AddAttribute(50, "IsSelectionActivated", IsSelectionActivated);
            builder.AddAttribute(51, "IsSelected", Data.IsChannelWidthFieldSelected);
            builder.AddAttribute(52, "OnSelectionChanged", EventCallback.Factory.Create<bool>(this, isSelected => { Data.IsChannelWidthFieldSelected = isSelected; }));
            builder.AddAttribute(53, "IsEditionActivated", IsEditionActivated);
            builder.AddAttribute(54, "Value", Data.ChannelWidth);
            // The channel width value is parsed back from the option's member name.
            builder.AddAttribute(55, "OnValueChanged", EventCallback.Factory.Create<object>(this, value =>
            {
                Enum.TryParse(value.ToString(), out EChannelWidth channelWidth);
                Data.ChannelWidth = channelWidth;
            }));
            builder.AddAttribute(56, "ChildContent", (RenderFragment)(optionsBuilder =>
            {
                optionsBuilder.AddMarkupContent(57, "<option value disabled selected hidden></option>");
                foreach (EChannelWidth channelWidth in Enum.GetValues(typeof(EChannelWidth)))
                {
                    if (channelWidth != default(EChannelWidth))
                    {
                        optionsBuilder.OpenElement(58, "option");
                        optionsBuilder.AddAttribute(59, "value", channelWidth);
                        optionsBuilder.AddContent(60, channelWidth.GetDescription());
                        optionsBuilder.CloseElement();
                    }
                }
            }));
            builder.CloseComponent();

            builder.AddMarkupContent(61, "\r\n\r\n    ");

            // The number inputs are typed int? so that the view model can hold null before a value
            // is entered.
            builder.OpenComponent<TInputFieldComponent<int?>>(62);
            builder.AddAttribute(63, "InputType", "number");
            builder.AddAttribute(64, "InputId", "WirelessElementPrimaryChannel");
            builder.AddAttribute(65, "InputLabel", "Primary channel");
            // Only a lower bound of 0 is passed; no MaxIntInput is set for this field.
            builder.AddAttribute(66, "MinIntInput", (int?)0);
            builder.AddAttribute(67, "IsSelectionActivated", IsSelectionActivated);
            builder.AddAttribute(68, "IsSelected", Data.IsPrimaryChannelFieldSelected);
            builder.AddAttribute(69, "OnSelectionChanged", EventCallback.Factory.Create<bool>(this, isSelected => { Data.IsPrimaryChannelFieldSelected = isSelected; }));
            builder.AddAttribute(70, "IsEditionActivated", IsEditionActivated);
            builder.AddAttribute(71, "Value", Data.PrimaryChannel);
            // When int.TryParse fails it yields 0, so clearing this field stores 0 rather than
            // null; for example, "" becomes 0 and "36" becomes 36.
            builder.AddAttribute(72, "OnValueChanged", EventCallback.Factory.Create<object>(this, value =>
            {
                int.TryParse(value.ToString(), out int primaryChannel);
                Data.PrimaryChannel = primaryChannel;
            }));
            builder.CloseComponent();

            builder.AddMarkupContent(73, "\r\n\r\n    ");

            builder.OpenComponent<TInputFieldComponent<int?>>(74);
            builder.AddAttribute(75, "InputType", "number");
            builder.AddAttribute(76, "InputId", "WirelessElementMaximalTransmitPower");
            // The label's dBm unit matches the MaximalTransmitPower_dBm property that the value is
            // written to.
            builder.AddAttribute(77, "InputLabel", "Maximal transmit power(dBm)");
            builder.AddAttribute(78, "MinIntInput", (int?)0);
            builder.AddAttribute(79, "IsSelectionActivated", IsSelectionActivated);
            builder.AddAttribute(80, "IsSelected", Data.IsMaximalTransmitPowerFieldSelected);
            builder.AddAttribute(81, "OnSelectionChanged", EventCallback.Factory.Create<bool>(this, isSelected => { Data.IsMaximalTransmitPowerFieldSelected = isSelected; }));
            builder.AddAttribute(82, "IsEditionActivated", IsEditionActivated);
            builder.AddAttribute(83, "Value", Data.MaximalTransmitPower_dBm);
            // This uses the same parsing as the primary channel: text that does not parse is
            // stored as 0.
            builder.AddAttribute(84, "OnValueChanged", EventCallback.Factory.Create<object>(this, value =>
            {
                int.TryParse(value.ToString(), out int maximalTransmitPower);
                Data.MaximalTransmitPower_dBm = maximalTransmitPower;
            }));
            builder.CloseComponent();

            // This closes the form-row div opened at sequence 0.
            builder.CloseElement();
        }
    }
}
