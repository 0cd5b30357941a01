/*
 * Renders one tab as a list item. A click passes the tab's TabLink to SetPageCallback, and the
 * item gets the "active" class when the cascaded CurrentTab equals TabLink.
 */
namespace Allanor.WaveManager.Client.Components.SettingComponents {
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.JSInterop;

    public class SettingTabTemplate : ComponentBase {
        [CascadingParameter]
        public ESettingTab CurrentTab { get; set; }
        
        [Parameter]
        public RenderFragment? ChildContent { get; set; }
        
        [Parameter]
        public string? Class { get; set; }
        
        [Parameter]
        public ESettingTab TabLink { get; set; }
        
        [Parameter]
        public EventCallback<ESettingTab> SetPageCallback { get; set; }

        /// <summary>
        /// Gives "active" for the selected tab and an empty string otherwise. For example, if both
        /// CurrentTab and TabLink are the same value, the class becomes "active " plus Class.
        /// </summary>
        private string _isActive =>
            CurrentTab != TabLink ? "" : "active";

        [Inject] private IJSRuntime JSRuntime { get; set; } = null!;

        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            builder.OpenElement(0, "li");
            // The parent decides which tab is current; this component only reports which tab was
            // clicked.
            builder.AddAttribute(1, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetPageCallback.InvokeAsync(TabLink)));
            builder.AddAttribute(2, "class", _isActive + " " + Class);
            builder.AddContent(3, ChildContent);
            builder.CloseElement();
        }
    }
}
