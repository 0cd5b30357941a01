/*
 * Shows the advanced operational settings inside an EditForm: a discovery timeout entered in
 * milliseconds, a product protection checkbox and a red note that explains the checkbox. Every
 * edit is written straight into the CurrentOperationalSetting object that the parent passes in, so
 * the parent sees each change in its own instance. When a field loses focus, OnSettingChanged is
 * raised so the parent can react. The parent must set CurrentOperationalSetting before the first
 * render, because the form reads its properties through null-forgiving accesses.
 */
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Services;
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Shared.DTO.Settings;
using Blazored.Modal;
using Blazored.Modal.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using System.Linq.Expressions;

namespace Allanor.WaveManager.Client.Components.SettingComponents.OperationalSettingComponents
{
    /// <summary>
    /// Builds its markup in code through RenderTreeBuilder calls; the sequence numbers are literals
    /// so Blazor's diffing can match frames between renders.
    /// </summary>
    public class AvancedSettingComponent : ComponentBase
    {
        /// <summary>
        /// Shared with the parent and edited in place, not copied; a null value makes the first
        /// property read in BuildSettingsForm throw.
        /// </summary>
        [Parameter]
        public OperationalSettingDTO? CurrentOperationalSetting { get; set; } = default!;

        /// <summary>
        /// Raised on blur of each input, with no arguments; the parent has to read the changed
        /// values from CurrentOperationalSetting itself.
        /// </summary>
        [Parameter]
        public EventCallback OnSettingChanged { get; set; }

        [Inject]
        IStringLocalizer<AvancedSettingComponent> _localize { get; set; } = default!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mt-2 d-flex");
            builder.OpenComponent<EditForm>(2);
            builder.AddComponentParameter(3, "Model", CurrentOperationalSetting);
            // The EditContext supplied by EditForm is ignored; the form body comes from
            // BuildSettingsForm, which has its own builder, so its sequence numbers start again at
            // 0.
            builder.AddComponentParameter(4, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder => BuildSettingsForm(formBuilder)));
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Writes two sections, each a heading followed by its controls, and closes every element
        /// it opens so the tree stays balanced.
        /// </summary>
        private void BuildSettingsForm(RenderTreeBuilder builder)
        {
            // Timeout
            builder.OpenElement(0, "div");
            builder.OpenElement(1, "h5");
            builder.AddAttribute(2, "class", "m-0");
            builder.AddContent(3, _localize["Timeout"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(4, "p");
            builder.AddAttribute(5, "class", "m-md-3 m-sm-1");
            builder.OpenElement(6, "label");
            builder.AddAttribute(7, "class", "form-check-label light-font");
            builder.AddContent(8, _localize["Discovery timeout"].Value);
            builder.CloseElement();
            builder.AddContent(9, " ");
            builder.OpenComponent<InputNumber<int>>(10);
            // These limits reach the InputNumber as extra HTML attributes, so the browser uses
            // them for the spinner; ValueChanged below assigns whatever value gets parsed.
            builder.AddComponentParameter(11, "min", "10");
            builder.AddComponentParameter(12, "max", "1000");
            builder.AddComponentParameter(13, "step", "10");
            builder.AddComponentParameter(14, "class", "small-plus-input ml-2 mr-1");
            // The browser fires change before blur, so by the time the parent is told, the new
            // value is already stored.
            builder.AddComponentParameter(15, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, () => OnSettingChanged.InvokeAsync()));
            builder.AddComponentParameter(16, "Value", CurrentOperationalSetting!.DiscoveringProductsTimeOut_Ms);
            // Writes straight into the parent's object, for example typing 250 sets
            // DiscoveringProductsTimeOut_Ms to 250.
            builder.AddComponentParameter(17, "ValueChanged", EventCallback.Factory.Create<int>(this, value => { CurrentOperationalSetting!.DiscoveringProductsTimeOut_Ms = value; }));
            // Gives EditForm the field identity it needs for validation and modified-state
            // tracking; an input without it throws.
            builder.AddComponentParameter(18, "ValueExpression", (Expression<Func<int>>)(() => CurrentOperationalSetting!.DiscoveringProductsTimeOut_Ms));
            builder.CloseComponent();
            builder.AddContent(19, " ");
            builder.OpenElement(20, "label");
            builder.AddAttribute(21, "class", "form-check-label light-font");
            builder.AddContent(22, _localize["ms"].Value);
            builder.CloseElement();
            builder.CloseElement();

            // Product protection
            builder.OpenElement(23, "div");
            builder.OpenElement(24, "h5");
            builder.AddAttribute(25, "class", "m-0");
            builder.AddContent(26, _localize["Product Protection"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", " m-md-3 m-sm-1");

            builder.OpenElement(29, "p");
            builder.AddAttribute(30, "class", "m-0 mb-2");
            builder.OpenElement(31, "label");
            builder.AddAttribute(32, "class", "form-check-label light-font");
            builder.OpenComponent<InputCheckbox>(33);
            builder.AddComponentParameter(34, "class", "custom-checkbox");
            builder.AddComponentParameter(35, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, () => OnSettingChanged.InvokeAsync()));
            // Same pattern as the timeout input: Value, ValueChanged and ValueExpression all point
            // at IsProductProtectionEnabled.
            builder.AddComponentParameter(36, "Value", CurrentOperationalSetting!.IsProductProtectionEnabled);
            builder.AddComponentParameter(37, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => { CurrentOperationalSetting!.IsProductProtectionEnabled = value; }));
            builder.AddComponentParameter(38, "ValueExpression", (Expression<Func<bool>>)(() => CurrentOperationalSetting!.IsProductProtectionEnabled));
            builder.CloseComponent();
            builder.AddContent(39, " ");
            builder.AddContent(40, _localize["Protect product pending configuration"].Value);
            builder.CloseElement();
            builder.CloseElement();

            // The warning is always shown, whatever the checkbox state, and is split into three
            // localized lines joined by raw <br> markup.
            builder.OpenElement(41, "label");
            builder.AddAttribute(42, "class", "form-check-label light-font mr-2");
            builder.OpenElement(43, "p");
            builder.AddAttribute(44, "class", "m-0 mb-2");
            builder.AddAttribute(45, "style", "color:red;");
            builder.AddContent(46, _localize["*With this option enabled, WaveManager will not attempt"].Value);
            builder.AddMarkupContent(47, "<br>");
            builder.AddContent(48, _localize["to change the configuration of products that already"].Value);
            builder.AddMarkupContent(49, "<br>");
            builder.AddContent(50, _localize["have unapplied changes by external means."].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
