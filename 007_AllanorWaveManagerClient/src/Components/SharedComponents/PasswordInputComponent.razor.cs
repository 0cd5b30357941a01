/*
 * Renders a password box followed by a lock icon. Clicking the icon switches the input between
 * masked and plain text. Every keystroke is copied into PasswordValue and pushed to the parent
 * through PasswordValueChanged, so a parent can bind the value both ways. The visibility flag is
 * private, is never sent to the parent, and starts masked.
 */
using Allanor.WaveManager.Shared.Extensions;
using Blazored.Toast.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Components.SharedComponents
{
    public class PasswordInputComponent : ComponentBase
    {
        [Inject] IJSRuntime JSRuntime { get; set; } = default!;

        [Parameter] public string CssId { get; set; } = default!;
        [Parameter] public string CssClass { get; set; } = default!;
        [Parameter] public bool IsDisabled { get; set; } = false;
        [Parameter] public string PasswordValue { get; set; } = default!;
        [Parameter] public EventCallback<string> PasswordValueChanged { get; set; }
        [Parameter] public string PlaceHolder { get; set; } = default!;
       
        /// <summary>
        /// This flag is only read when the input's type is rendered. The icon toggles it, and
        /// ComponentBase re-renders after the click handler, so no explicit StateHasChanged is
        /// needed.
        /// </summary>
        bool _isPasswordVisible { get; set; } = false;

        void OnPasswordVisibilityChanged()
        {
            _isPasswordVisible = !_isPasswordVisible;
        }

        void OnInputChanged(ChangeEventArgs args)
        {
            // Stores the value locally first, so the next render shows it before the parent writes
            // the parameter back. The callback's task is not awaited.
            PasswordValue = args.Value!.ToString()!;
            PasswordValueChanged.InvokeAsync(PasswordValue);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "input-group");

            builder.OpenElement(2, "input");
            builder.AddAttribute(3, "type", _isPasswordVisible ? "text" : "password");
            builder.AddAttribute(4, "placeholder", PlaceHolder);
            builder.AddAttribute(5, "id", CssId);
            builder.AddAttribute(6, "class", CssClass);
            builder.AddAttribute(7, "value", PasswordValue);
            builder.AddAttribute(8, "disabled", IsDisabled);
            // oninput fires on each keystroke rather than on blur, so the parent sees every
            // intermediate value.
            builder.AddAttribute(9, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInputChanged));
            builder.CloseElement();

            builder.AddMarkupContent(10, "\r\n\t");

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "input-group-append");
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "input-group-text");
            builder.OpenElement(15, "span");
            builder.AddAttribute(16, "class", "fas fa-lock");
            builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnPasswordVisibilityChanged));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
