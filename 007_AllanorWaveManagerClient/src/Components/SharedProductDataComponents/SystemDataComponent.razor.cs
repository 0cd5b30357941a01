/*
 * Renders one row of four labelled inputs (hostname, description, NTP server name and NTP server
 * port) bound to the SystemDataVM passed in as Data. Each input receives the selection and edition
 * flags inherited from BaseProductItemDataComponent plus its own per-field selection flag taken
 * from Data. Event callbacks write selection toggles and edited values straight back into Data, so
 * the view model holds the form state between renders. Data must be set before the first render
 * because every field reads from it.
 */
using Allanor.WaveManager.Client.Components.SharedEditableComponents;
using Allanor.WaveManager.Shared.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Microsoft.Extensions.Localization;
using Allanor.WaveManager.Client.Components.SharedProductDataComponents.ViewModels;

namespace Allanor.WaveManager.Client.Components.SharedProductDataComponents
{
    /// <summary>
    /// The render tree is built by hand, and every sequence number is a fixed literal in source
    /// order. Blazor's diffing matches frames by these numbers, so a new field should get new
    /// literals rather than values computed at run time.
    /// </summary>
    public class SystemDataComponent : BaseProductItemDataComponent
    {
        [Parameter] public SystemDataVM Data { get; set; }

        [Inject] IStringLocalizer<SystemDataComponent> _localize { get; set; }

        [Inject] private IJSRuntime JSRuntime { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The wrapping div holds all four fields and is closed by the last step, after the
            // port input.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-row m-2");

            builder.OpenComponent<TInputFieldComponent<string>>(2);
            builder.AddAttribute(3, "InputType", "text");
            builder.AddAttribute(4, "InputId", "SystemHostname");
            // The cast turns the LocalizedString from the indexer into the plain string that the
            // InputLabel parameter expects.
            builder.AddAttribute(5, "InputLabel", (string)_localize["Hostname"]);
            builder.AddAttribute(6, "IsSelectionActivated", IsSelectionActivated);
            builder.AddAttribute(7, "IsSelected", Data.IsHostnameFieldSelected);
            // The callback is created with this component as receiver, so Blazor re-renders this
            // component after the flag is stored and the field shows its new selection state.
            builder.AddAttribute(8, "OnSelectionChanged", EventCallback.Factory.Create<bool>(this, isSelected => { Data.IsHostnameFieldSelected = isSelected; }));
            builder.AddAttribute(9, "IsEditionActivated", IsEditionActivated);
            builder.AddAttribute(10, "Value", Data.Hostname);
            // The value arrives as object and is stored as its string form; the three text fields
            // all follow this pattern.
            builder.AddAttribute(11, "OnValueChanged", EventCallback.Factory.Create<object>(this, value => { Data.Hostname = value.ToString(); }));
            builder.CloseComponent();

            // This whitespace markup matches the spacing between the inputs in the form.
            builder.AddMarkupContent(12, "\r\n\r\n    ");

            builder.OpenComponent<TInputFieldComponent<string>>(13);
            builder.AddAttribute(14, "InputType", "text");
            builder.AddAttribute(15, "InputId", "SystemDescription");
            builder.AddAttribute(16, "InputLabel", (string)_localize["Description"]);
            builder.AddAttribute(17, "IsSelectionActivated", IsSelectionActivated);
            builder.AddAttribute(18, "IsSelected", Data.IsDescriptionFieldSelected);
            builder.AddAttribute(19, "OnSelectionChanged", EventCallback.Factory.Create<bool>(this, isSelected => { Data.IsDescriptionFieldSelected = isSelected; }));
            builder.AddAttribute(20, "IsEditionActivated", IsEditionActivated);
            builder.AddAttribute(21, "Value", Data.Description);
            builder.AddAttribute(22, "OnValueChanged", EventCallback.Factory.Create<object>(this, value => { Data.Description = value.ToString(); }));
            builder.CloseComponent();

            builder.AddMarkupContent(23, "\r\n\r\n    ");

            builder.OpenComponent<TInputFieldComponent<string>>(24);
            builder.AddAttribute(25, "InputType", "text");
            builder.AddAttribute(26, "InputId", "SystemNTPServerName");
            builder.AddAttribute(27, "InputLabel", (string)_localize["NTP server name"]);
            builder.AddAttribute(28, "IsSelectionActivated", IsSelectionActivated);
            builder.AddAttribute(29, "IsSelected", Data.IsNTPServerNameFieldSelected);
            builder.AddAttribute(30, "OnSelectionChanged", EventCallback.Factory.Create<bool>(this, isSelected => { Data.IsNTPServerNameFieldSelected = isSelected; }));
            builder.AddAttribute(31, "IsEditionActivated", IsEditionActivated);
            builder.AddAttribute(32, "Value", Data.NTPServerName);
            builder.AddAttribute(33, "OnValueChanged", EventCallback.Factory.Create<object>(this, value => { Data.NTPServerName = value.ToString(); }));
            builder.CloseComponent();

            builder.AddMarkupContent(34, "\r\n\r\n    ");

            // The type argument is int? rather than int so that the port can stay null while the
            // field is empty.
            builder.OpenComponent<TInputFieldComponent<int?>>(35);
            builder.AddAttribute(36, "InputType", "number");
            builder.AddAttribute(37, "InputId", "SystemNTPServerPort");
            builder.AddAttribute(38, "InputLabel", (string)_localize["NTP server port"]);
            // The 1 to 65535 bounds go only to the input component; the parsing callback below
            // does not check them, so "70000" parses and is stored as 70000.
            builder.AddAttribute(39, "MinIntInput", (int?)1);
            builder.AddAttribute(40, "MaxIntInput", (int?)65535);
            builder.AddAttribute(41, "IsSelectionActivated", IsSelectionActivated);
            builder.AddAttribute(42, "IsSelected", Data.IsNTPServerPortFieldSelected);
            builder.AddAttribute(43, "OnSelectionChanged", EventCallback.Factory.Create<bool>(this, isSelected => { Data.IsNTPServerPortFieldSelected = isSelected; }));
            builder.AddAttribute(44, "IsEditionActivated", IsEditionActivated);
            builder.AddAttribute(45, "Value", Data.NTPServerPort);
            builder.AddAttribute(46, "OnValueChanged", EventCallback.Factory.Create<object>(this, value =>
            {
                // A value that is missing or does not parse stores null, so clearing or mistyping the
                // field leaves it empty for the required check.
                Data.NTPServerPort = int.TryParse(value?.ToString(), out int port) ? port : (int?)null;
            }));
            builder.CloseComponent();

            // This closes the form-row div opened at sequence 0.
            builder.CloseElement();
        }
    }
}
