/*
 * Renders one row of four fields for the WirelessInterfaceDataVM passed in as Data: a role
 * dropdown, an SSID text box, a security mode dropdown and a password-type security key input.
 * Most fields follow the shared pattern of selection flags and write-back callbacks. The security
 * mode and key are linked: changing either the mode value or the mode's selection calls
 * HandleSecurityModeChanges, which resets the key's selection flag and re-renders. The key input
 * is disabled whenever Data.IsSecurityEnabled is false.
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
    public class WirelessInterfaceDataComponent : BaseProductItemDataComponent
    {
        [Parameter] public WirelessInterfaceDataVM Data { get; set; }

        [Inject] private IStringLocalizer<WirelessElementDataComponent> _localize { get; set; }

        [Inject] private IJSRuntime JSRuntime { get; set; }
       
        /// <summary>
        /// Outside edition mode the key is always marked selected; in edition mode it follows
        /// IsSecurityEnabled. For example, with IsEditionActivated true and IsSecurityEnabled
        /// false, the key is deselected.
        /// </summary>
        void HandleSecurityModeChanges()
        {
            Data.IsSecurityKeyFieldSelected = !IsEditionActivated || Data.IsSecurityEnabled;
            // The re-render lets the key field pick up its new IsSelected and IsDisabled values
            // right away.
            StateHasChanged();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-row m-2");

            builder.OpenComponent<TSelectFieldComponent<EWirelessRole?>>(2);
            builder.AddAttribute(3, "InputId", "WirelessInterfaceRole");
            builder.AddAttribute(4, "InputLabel", "Wireless role");
            builder.AddAttribute(5, "IsSelectionActivated", IsSelectionActivated);
            builder.AddAttribute(6, "IsSelected", Data.IsRoleFieldSelected);
            builder.AddAttribute(7, "OnSelectionChanged", EventCallback.Factory.Create<bool>(this, isSelected => { Data.IsRoleFieldSelected = isSelected; }));
            builder.AddAttribute(8, "IsEditionActivated", IsEditionActivated);
            builder.AddAttribute(9, "Value", Data.Role);
            builder.AddAttribute(10, "OnValueChanged", EventCallback.Factory.Create<object>(this, value =>
            {
                // A failed parse stores default(EWirelessRole), a member that the role options
                // below never offer.
                Enum.TryParse(value.ToString(), out EWirelessRole role);
                Data.Role = role;
            }));
            builder.AddAttribute(11, "ChildContent", (RenderFragment)(optionsBuilder =>
            {
                optionsBuilder.AddMarkupContent(12, "<option value disabled selected hidden></option>");
                foreach (EWirelessRole role in Enum.GetValues(typeof(EWirelessRole)))
                {
                    // The default role is left out of the choices, so only non-default roles can
                    // be selected.
                    if (role != default(EWirelessRole))
                    {
                        optionsBuilder.OpenElement(13, "option");
                        optionsBuilder.AddAttribute(14, "value", role);
                        optionsBuilder.AddContent(15, role.GetDescription());
                        optionsBuilder.CloseElement();
                    }
                }
            }));
            builder.CloseComponent();

            builder.AddMarkupContent(16, "\r\n\r\n    ");

            builder.OpenComponent<TInputFieldComponent<string>>(17);
            builder.AddAttribute(18, "InputType", "text");
            builder.AddAttribute(19, "InputId", "WirelessInterfaceSsid");
            builder.AddAttribute(20, "InputLabel", "SSID");
            builder.AddAttribute(21, "IsSelectionActivated", IsSelectionActivated);
            builder.AddAttribute(22, "IsSelected", Data.IsSsidFieldSelected);
            builder.AddAttribute(23, "OnSelectionChanged", EventCallback.Factory.Create<bool>(this, isSelected => { Data.IsSsidFieldSelected = isSelected; }));
            builder.AddAttribute(24, "IsEditionActivated", IsEditionActivated);
            builder.AddAttribute(25, "Value", Data.Ssid);
            builder.AddAttribute(26, "OnValueChanged", EventCallback.Factory.Create<object>(this, value => { Data.Ssid = value.ToString(); }));
            builder.CloseComponent();

            builder.AddMarkupContent(27, "\r\n                                \r\n    ");

            builder.OpenComponent<TSelectFieldComponent<EWirelessSecurityMode?>>(28);
            builder.AddAttribute(29, "InputId", "WirelessInterfaceSecurityMode");
            builder.AddAttribute(30, "InputLabel", "Security mode");
            builder.AddAttribute(31, "IsSelectionActivated", IsSelectionActivated);
            builder.AddAttribute(32, "IsSelected", Data.IsSecurityModeFieldSelected);
            // Toggling the mode's selection also re-syncs the key's selection flag through
            // HandleSecurityModeChanges.
            builder.AddAttribute(33, "OnSelectionChanged", EventCallback.Factory.Create<bool>(this, isSelected =>
            {
                Data.IsSecurityModeFieldSelected = isSelected;
                HandleSecurityModeChanges();
            }));
            builder.AddAttribute(34, "IsEditionActivated", IsEditionActivated);
            builder.AddAttribute(35, "Value", Data.SecurityMode);
            builder.AddAttribute(36, "OnValueChanged", EventCallback.Factory.Create<object>(this, value =>
            {
                // The new mode is stored before HandleSecurityModeChanges runs, so that method
                // reads Data after the change.
                Enum.TryParse(value.ToString(), out EWirelessSecurityMode securityMode);
                Data.SecurityMode = securityMode;
                HandleSecurityModeChanges();
            }));
            builder.AddAttribute(37, "ChildContent", (RenderFragment)(optionsBuilder =>
            {
                optionsBuilder.AddMarkupContent(38, "<option value disabled selected hidden></option>");
                // Every EWirelessSecurityMode member is listed, including the default one, unlike
                // the role dropdown.
                foreach (EWirelessSecurityMode securityMode in Enum.GetValues(typeof(EWirelessSecurityMode)))
                {
                    optionsBuilder.OpenElement(39, "option");
                    optionsBuilder.AddAttribute(40, "value", securityMode);
                    optionsBuilder.AddContent(41, securityMode.GetDescription());
                    optionsBuilder.CloseElement();
                }
            }));
            builder.CloseComponent();

            builder.AddMarkupContent(42, "\r\n\r\n    ");

            builder.OpenComponent<TInputFieldComponent<string>>(43);
            // The password input type keeps the key text masked while it is typed.
            builder.AddAttribute(44, "InputType", "password");
            builder.AddAttribute(45, "InputId", "WirelessInterfaceSecurityKey");
            builder.AddAttribute(46, "InputLabel", "Security key");
            builder.AddAttribute(47, "IsSelectionActivated", IsSelectionActivated);
            builder.AddAttribute(48, "IsSelected", Data.IsSecurityKeyFieldSelected);
            builder.AddAttribute(49, "OnSelectionChanged", EventCallback.Factory.Create<bool>(this, isSelected => { Data.IsSecurityKeyFieldSelected = isSelected; }));
            builder.AddAttribute(50, "IsEditionActivated", IsEditionActivated);
            builder.AddAttribute(51, "Value", Data.SecurityKey);
            builder.AddAttribute(52, "OnValueChanged", EventCallback.Factory.Create<object>(this, value => { Data.SecurityKey = value.ToString(); }));
            // The field is disabled while security is off, so it cannot be edited; the value
            // already stored in Data is left as it is.
            builder.AddAttribute(53, "IsDisabled", !Data.IsSecurityEnabled);
            builder.CloseComponent();

            // This closes the form-row div opened at sequence 0.
            builder.CloseElement();
        }
    }
}
