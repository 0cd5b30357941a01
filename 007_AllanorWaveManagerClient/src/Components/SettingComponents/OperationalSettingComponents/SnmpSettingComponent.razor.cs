/*
 * Builds the SNMP section of an operational settings form by writing the Blazor render tree by
 * hand rather than in Razor markup. Every input is bound straight to `CurrentOperationalSetting`,
 * so edits change that object in place. The parent is told through `OnSettingChanged` when a field
 * loses focus, not on each keystroke. The version radios, community strings, timeout and retry
 * count are always editable. The SNMPv3 user and security fields are enabled or disabled from the
 * chosen version and security level. Helper methods wrap their output in render-tree regions, so
 * each helper numbers its own frames from zero.
 */
using System.Linq.Expressions;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Allanor.WaveManager.Client.Components.SettingComponents.OperationalSettingComponents;
/// <summary>
/// A plain `ComponentBase` that overrides `BuildRenderTree`; it has no `.razor` markup of its own.
/// </summary>
public class SnmpSettingComponent : ComponentBase
{
    /// <summary>
    /// Must be set before the first render, because the derived disabled flags and every binding
    /// dereference it.
    /// </summary>
    [Parameter]
    public OperationalSettingDTO CurrentOperationalSetting { get; set; }

    /// <summary>
    /// Raised from the blur handler of each input, after the binding has already written the new
    /// value into the setting object.
    /// </summary>
    [Parameter]
    public EventCallback OnSettingChanged {get;set;}

    [Inject]
    IStringLocalizer<SnmpSettingComponent> _localize { get; set; }

    /// <summary>
    /// The user, security model and key fields only apply to SNMPv3, so every version other than
    /// `Version3` disables them.
    /// </summary>
    private bool _isSecurityDisabled => CurrentOperationalSetting.SnmpVersion != ESnmpVersion.Version3;
    /// <summary>
    /// With `Version3` and security level `None`, authentication is disabled. With `Version2`, it
    /// is disabled whatever the level is.
    /// </summary>
    private bool _isAuthenticationDisabled => CurrentOperationalSetting.SnmpSecurityLevel == ESnmpSecurity.None || _isSecurityDisabled;
    /// <summary>
    /// Encryption needs both `Version3` and `AuthPrivacy`. `AuthNoPrivacy`-style levels enable
    /// authentication but leave encryption disabled.
    /// </summary>
    private bool _isEncryptionDisabled => CurrentOperationalSetting.SnmpSecurityLevel != ESnmpSecurity.AuthPrivacy || _isSecurityDisabled;

    /// <summary>
    /// Visibility toggles are view state kept only in the component. They are never written to the
    /// DTO.
    /// </summary>
    private bool _isPasswordVisible;
    private bool _isEncryptionPasswordVisible;

    /// <summary>
    /// Reads the radio's `value` attribute, which `AddVersionOption` wrote as the enum's integer.
    /// The browser returns it as a string, which `Convert.ToInt32` parses before the cast back to
    /// the enum.
    /// </summary>
    private void VersionChanged(ChangeEventArgs args)
    {
        CurrentOperationalSetting.SnmpVersion = (ESnmpVersion)Convert.ToInt32(args.Value);
    }

    /// <summary>
    /// Switching the `type` attribute between `password` and `text` is the only thing that shows or
    /// masks the typed key.
    /// </summary>
    private string _authenticationFieldType => _isPasswordVisible ? "text" : "password";
    private string _encryptionFieldType => _isEncryptionPasswordVisible ? "text" : "password";

    private void ChangeAuthenticationPasswordVisibility() => _isPasswordVisible = !_isPasswordVisible;

    private void ChangeEncryptionPasswordVisibility() => _isEncryptionPasswordVisible = !_isEncryptionPasswordVisible;

    /// <summary>
    /// Creates a fresh callback on each access and ignores the focus event arguments. Using `this`
    /// as the receiver makes the component re-render after notifying the parent.
    /// </summary>
    private EventCallback<FocusEventArgs> SettingChangedOnBlur =>
        EventCallback.Factory.Create<FocusEventArgs>(this, () => OnSettingChanged.InvokeAsync());

    /// <summary>
    /// Wraps the content in an `EditForm` so the `Input*` components receive the cascading
    /// `EditContext` they need.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mt-2 d-flex");
        builder.OpenComponent<EditForm>(2);
        builder.AddComponentParameter(3, "Model", CurrentOperationalSetting);
        // The lambda ignores the `EditContext` argument and returns `BuildFormContent` as the
        // render fragment.
        builder.AddAttribute(4, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormContent));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Lays out four sections: version, community, timeout and security. Sequence numbers at this
    /// level run from 0 to 34, and each helper renders inside its own region.
    /// </summary>
    private void BuildFormContent(RenderTreeBuilder builder)
    {
        AddSectionTitle(builder, 0, "Version");
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", " m-md-3 m-sm-1");
        AddVersionOption(builder, 3, ESnmpVersion.Version1, "version1");
        AddVersionOption(builder, 4, ESnmpVersion.Version2, "version2");
        AddVersionOption(builder, 5, ESnmpVersion.Version3, "version3");
        builder.CloseElement();

        AddSectionTitle(builder, 6, "Community");
        builder.OpenElement(7, "table");
        builder.AddAttribute(8, "class", "m-md-3 m-sm-1");
        AddCommunityRow(builder, 9, "Read", "snmpPublic", CurrentOperationalSetting.SnmpReadCommunity,
            value => CurrentOperationalSetting.SnmpReadCommunity = value, () => CurrentOperationalSetting.SnmpReadCommunity);
        AddCommunityRow(builder, 10, "Write", "snmpPrivate", CurrentOperationalSetting.SnmpWriteCommunity,
            value => CurrentOperationalSetting.SnmpWriteCommunity = value, () => CurrentOperationalSetting.SnmpWriteCommunity);
        builder.CloseElement();

        AddSectionTitle(builder, 11, "Timeout");
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "m-md-3 m-sm-1");
        builder.OpenElement(14, "p");
        builder.AddAttribute(15, "class", "m-0 mb-2");
        AddLabel(builder, 16, "Timeout");
        // Adds a literal newline between the label and the input so inline whitespace separates
        // them, just as it would in markup text.
        builder.AddMarkupContent(17, "\n");
        // `min`, `max` and `step` are passed as strings and become plain HTML attributes on the
        // number input. They guide the browser (100 to 10000 ms in steps of 100), but this code
        // does not clamp the bound value.
        AddNumberInput(builder, 18, "100", "10000", "100", "ml-2 mr-1 small-plus-input", CurrentOperationalSetting.SnmpTimeOut_Ms,
            value => CurrentOperationalSetting.SnmpTimeOut_Ms = value, () => CurrentOperationalSetting.SnmpTimeOut_Ms);
        builder.AddMarkupContent(19, "\n");
        AddLabel(builder, 20, "ms");
        builder.CloseElement();
        builder.OpenElement(21, "p");
        builder.AddAttribute(22, "class", "m-0");
        AddLabel(builder, 23, "Retry number");
        builder.AddMarkupContent(24, "\n");
        // A null `step` omits the attribute, so the retry input uses the browser's default step
        // over the range 0 to 9.
        AddNumberInput(builder, 25, "0", "9", null, "small-input ml-2 mr-1", CurrentOperationalSetting.SnmpRetryNumber,
            value => CurrentOperationalSetting.SnmpRetryNumber = value, () => CurrentOperationalSetting.SnmpRetryNumber);
        builder.CloseElement();
        builder.CloseElement();

        AddSectionTitle(builder, 26, "Security");
        builder.OpenElement(27, "table");
        builder.AddAttribute(28, "class", " m-md-3 m-sm-1");

        // Each security row sits in its own region because `OpenSecurityRow` always uses sequences
        // 0 to 7 and the field continues at 8. Without regions, the six rows would reuse the same
        // numbers at one level.
        builder.OpenRegion(29);
        OpenSecurityRow(builder, "User", "pb-2");
        builder.OpenComponent<InputText>(8);
        // The user name field follows only the SNMPv3 check, not the security level.
        builder.AddComponentParameter(9, "disabled", _isSecurityDisabled);
        builder.AddComponentParameter(10, "onblur", SettingChangedOnBlur);
        AddBinding(builder, 11, CurrentOperationalSetting.SnmpUsm,
            value => CurrentOperationalSetting.SnmpUsm = value, () => CurrentOperationalSetting.SnmpUsm);
        builder.CloseComponent();
        CloseSecurityRow(builder);
        builder.CloseRegion();

        builder.OpenRegion(30);
        OpenSecurityRow(builder, "Security model", "pb-2");
        AddEnumSelect(builder, 8, _isSecurityDisabled, CurrentOperationalSetting.SnmpSecurityLevel,
            value => CurrentOperationalSetting.SnmpSecurityLevel = value, () => CurrentOperationalSetting.SnmpSecurityLevel);
        CloseSecurityRow(builder);
        builder.CloseRegion();

        builder.OpenRegion(31);
        OpenSecurityRow(builder, "Authentication", "pb-2");
        AddEnumSelect(builder, 8, _isAuthenticationDisabled, CurrentOperationalSetting.SnmpAuthenticationAlgorithm,
            value => CurrentOperationalSetting.SnmpAuthenticationAlgorithm = value, () => CurrentOperationalSetting.SnmpAuthenticationAlgorithm);
        CloseSecurityRow(builder);
        builder.CloseRegion();

        builder.OpenRegion(32);
        OpenSecurityRow(builder, "Authentication key", "pb-2");
        AddPasswordField(builder, 8, _isAuthenticationDisabled, _authenticationFieldType, CurrentOperationalSetting.SnmpAuthenticationPassword,
            value => CurrentOperationalSetting.SnmpAuthenticationPassword = value, () => CurrentOperationalSetting.SnmpAuthenticationPassword,
            ChangeAuthenticationPasswordVisibility);
        CloseSecurityRow(builder);
        builder.CloseRegion();

        builder.OpenRegion(33);
        OpenSecurityRow(builder, "Encryption", "pb-2");
        AddEnumSelect(builder, 8, _isEncryptionDisabled, CurrentOperationalSetting.SnmpPrivacyAlgorithm,
            value => CurrentOperationalSetting.SnmpPrivacyAlgorithm = value, () => CurrentOperationalSetting.SnmpPrivacyAlgorithm);
        CloseSecurityRow(builder);
        builder.CloseRegion();

        builder.OpenRegion(34);
        // A null cell class leaves the last row's cells without the `pb-2` bottom padding the
        // other rows get.
        OpenSecurityRow(builder, "Encryption key", null);
        AddPasswordField(builder, 8, _isEncryptionDisabled, _encryptionFieldType, CurrentOperationalSetting.SnmpPrivacyPassword,
            value => CurrentOperationalSetting.SnmpPrivacyPassword = value, () => CurrentOperationalSetting.SnmpPrivacyPassword,
            ChangeEncryptionPasswordVisibility);
        CloseSecurityRow(builder);
        builder.CloseRegion();

        builder.CloseElement();
    }

    /// <summary>
    /// Renders an `h5` heading whose text is the localized string for `key`. The region makes the
    /// inner sequences 0 to 3 local to this call.
    /// </summary>
    private void AddSectionTitle(RenderTreeBuilder builder, int sequence, string key)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.OpenElement(1, "h5");
        builder.AddAttribute(2, "class", "m-0 ");
        builder.AddContent(3, _localize[key].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void AddLabel(RenderTreeBuilder builder, int sequence, string key)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, "class", "form-check-label light-font");
        builder.AddContent(2, _localize[key].Value);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders one radio button and its label. `checked` is recomputed on each render from the
    /// current version, so only the matching radio appears selected. The label text is the
    /// localized description of the enum value, and `for` links it to the radio through `id`.
    /// </summary>
    private void AddVersionOption(RenderTreeBuilder builder, int sequence, ESnmpVersion version, string id)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "p");
        builder.AddAttribute(1, "class", "m-0");
        builder.OpenElement(2, "input");
        builder.AddAttribute(3, "type", "radio");
        builder.AddAttribute(4, "id", id);
        builder.AddAttribute(5, "value", (int)version);
        builder.AddAttribute(6, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, VersionChanged));
        builder.AddAttribute(7, "checked", CurrentOperationalSetting.SnmpVersion == version);
        builder.AddAttribute(8, "onblur", SettingChangedOnBlur);
        builder.AddAttribute(9, "disabled", false);
        builder.CloseElement();
        builder.AddMarkupContent(10, "\n");
        builder.OpenElement(11, "label");
        builder.AddAttribute(12, "class", "form-check-label light-font");
        builder.AddAttribute(13, "for", id);
        builder.AddContent(14, _localize[version.GetDescription()].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders a two-cell table row: a localized label tied to the text input through `id`, and a
    /// bound `InputText` with blur notification.
    /// </summary>
    private void AddCommunityRow(RenderTreeBuilder builder, int sequence, string labelKey, string id, string value, Action<string> setValue, Expression<Func<string>> valueExpression)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "tr");
        builder.OpenElement(1, "td");
        builder.AddAttribute(2, "class", "pb-2");
        builder.OpenElement(3, "label");
        builder.AddAttribute(4, "class", "form-check-label light-font");
        builder.AddAttribute(5, "for", id);
        builder.AddContent(6, _localize[labelKey].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(7, "td");
        builder.AddAttribute(8, "class", "pb-2");
        builder.OpenComponent<InputText>(9);
        builder.AddComponentParameter(10, "id", id);
        builder.AddComponentParameter(11, "onblur", SettingChangedOnBlur);
        builder.AddComponentParameter(12, "class", "ml-2");
        AddBinding(builder, 13, value, setValue, valueExpression);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders an `InputNumber&lt;int&gt;` bound through `AddBinding`. The binding uses sequences 6
    /// to 8 inside the region.
    /// </summary>
    private void AddNumberInput(RenderTreeBuilder builder, int sequence, string min, string max, string step, string cssClass, int value, Action<int> setValue, Expression<Func<int>> valueExpression)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<InputNumber<int>>(0);
        builder.AddComponentParameter(1, "min", min);
        builder.AddComponentParameter(2, "max", max);
        if (step != null)
        {
            builder.AddComponentParameter(3, "step", step);
        }
        builder.AddComponentParameter(4, "class", cssClass);
        builder.AddComponentParameter(5, "onblur", SettingChangedOnBlur);
        AddBinding(builder, 6, value, setValue, valueExpression);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Opens a `tr`, writes the label cell and leaves the value `td` open. The caller must open a
    /// region first, add its field at sequence 8 or above, and then call `CloseSecurityRow` to
    /// close the `td` and then the `tr`.
    /// </summary>
    private void OpenSecurityRow(RenderTreeBuilder builder, string labelKey, string cellClass)
    {
        builder.OpenElement(0, "tr");
        builder.OpenElement(1, "td");
        if (cellClass != null)
        {
            builder.AddAttribute(2, "class", cellClass);
        }
        builder.OpenElement(3, "label");
        builder.AddAttribute(4, "class", "form-check-label light-font mr-2");
        builder.AddContent(5, _localize[labelKey].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(6, "td");
        if (cellClass != null)
        {
            builder.AddAttribute(7, "class", cellClass);
        }
    }

    /// <summary>
    /// Closes the value cell and then the row that `OpenSecurityRow` left open, in that order.
    /// </summary>
    private static void CloseSecurityRow(RenderTreeBuilder builder)
    {
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Renders an `InputSelect` with one option for each value `Enum.GetValues` returns for
    /// `TEnum`. The binding takes sequences 4 to 6, so the child content uses 7.
    /// </summary>
    private void AddEnumSelect<TEnum>(RenderTreeBuilder builder, int sequence, bool disabled, TEnum value, Action<TEnum> setValue, Expression<Func<TEnum>> valueExpression) where TEnum : struct, Enum
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<InputSelect<TEnum>>(0);
        builder.AddComponentParameter(1, "disabled", disabled);
        builder.AddComponentParameter(2, "style", "height:30px;width:100%");
        builder.AddComponentParameter(3, "onblur", SettingChangedOnBlur);
        AddBinding(builder, 4, value, setValue, valueExpression);
        // Each option's `value` is the enum value itself. `InputSelect` parses the selected value
        // back into `TEnum` when the user picks an option, and the option text is the localized
        // description.
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(optionsBuilder =>
        {
            foreach (TEnum option in Enum.GetValues<TEnum>())
            {
                optionsBuilder.OpenElement(0, "option");
                optionsBuilder.AddAttribute(1, "value", option);
                optionsBuilder.AddContent(2, _localize[EnumExtensions.GetDescription(option)].Value);
                optionsBuilder.CloseElement();
            }
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders a bound text input whose `type` comes from the caller, plus an eye button that runs
    /// `toggleVisibility`. The binding uses sequences 7 to 9, so the following span starts at 10.
    /// </summary>
    private void AddPasswordField(RenderTreeBuilder builder, int sequence, bool disabled, string fieldType, string value, Action<string> setValue, Expression<Func<string>> valueExpression, Action toggleVisibility)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "input-group d-flex flex-row");
        builder.OpenComponent<InputText>(2);
        builder.AddComponentParameter(3, "disabled", disabled);
        builder.AddComponentParameter(4, "type", fieldType);
        builder.AddComponentParameter(5, "style", "flex:1 auto");
        builder.AddComponentParameter(6, "onblur", SettingChangedOnBlur);
        AddBinding(builder, 7, value, setValue, valueExpression);
        builder.CloseComponent();
        builder.OpenElement(10, "span");
        builder.AddAttribute(11, "class", "input-group-append");
        builder.OpenElement(12, "button");
        // Wrapping the toggle in an `EventCallback` with this component as receiver triggers a
        // re-render, which makes the new visibility flag produce the other `type` value.
        builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, toggleVisibility));
        builder.AddAttribute(14, "class", "btn btn-default btn-sm");
        builder.AddMarkupContent(15, "<i class=\"far fa-eye\"></i>");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void AddBinding<T>(RenderTreeBuilder builder, int sequence, T value, Action<T> setValue, Expression<Func<T>> valueExpression)
    {
        builder.AddComponentParameter(sequence, "Value", value);
        // The setter writes into the DTO, and the resulting re-render refreshes the disabled
        // flags. For example, choosing security level `None` immediately disables both key rows.
        builder.AddComponentParameter(sequence + 1, "ValueChanged", EventCallback.Factory.Create<T>(this, setValue));
        builder.AddComponentParameter(sequence + 2, "ValueExpression", valueExpression);
    }
}
