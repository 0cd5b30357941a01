/*
 * Renders a select whose options are the members of the enum Tenum, minus any whose integer value
 * is listed in ExpelledValues. Each option is labeled with its localized description and carries
 * its integer as a string value. A change updates TagValue only inside the component. The parent
 * hears the new value through TagValueChanged when the select loses focus, so the two-way binding
 * reaches the parent on blur rather than on each change.
 */
using Allanor.WaveManager.Shared.Extensions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Client.Components.SharedComponents
{
    public class ComboEnumTagComponent<Tenum> : ComponentBase
    {
        [Inject]
        IStringLocalizer<App> Localize { get; set; }

        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// Any attribute the parent passes that matches no parameter is captured here and added to
        /// the select.
        /// </summary>
        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object>? ComboTagAttributs { get; set; }

        [Parameter]
        public string TagValue { get; set; }

        [Parameter]
        public EventCallback<string> TagValueChanged { get; set; }

        [Parameter]
        public int[]? ExpelledValues { get; set; }

        private async Task OnValueBlur()
        {
            await TagValueChanged.InvokeAsync(this.TagValue);
        }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "select");
            __builder.AddAttribute(1, "class", "form-select");
            // These attributes are added after class, so a captured class replaces form-select
            // because the later attribute with the same name wins. The onblur, value and onchange
            // attributes come after and cannot be replaced this way.
            __builder.AddMultipleAttributes(2, ComboTagAttributs);
            __builder.AddAttribute(3, "onblur", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.FocusEventArgs>(this, OnValueBlur));
            __builder.AddAttribute(4, "value", TagValue);
            // The binder writes the picked option string into TagValue without notifying the
            // parent. SetUpdatesAttributeName tells the renderer that this handler keeps value in
            // sync.
            __builder.AddAttribute(5, "onchange", EventCallback.Factory.CreateBinder(this, __value => TagValue = __value, TagValue));
            __builder.SetUpdatesAttributeName("value");
            foreach (var value in System.Enum.GetValues(typeof(Tenum)))
            {
                // Tenum must have int as its underlying type, because each boxed member is unboxed
                // to int here. With ExpelledValues {0}, the member with value 0 gets no option. A
                // null ExpelledValues keeps every member.
                if (ExpelledValues == null || !ExpelledValues.Contains((int)value))
                {
                    __builder.OpenElement(6, "option");
                    __builder.AddAttribute(7, "value", ((int)value).ToString());
                    __builder.AddContent(8, Localize[((System.Enum)value).GetDescription()]);
                    __builder.CloseElement();
                }
            }

            __builder.CloseElement();
        }
    }
}
