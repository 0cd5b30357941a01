/*
 * Renders one chart tab as an li element whose click reports its TabLink through SetPageCallback.
 * This lets the parent change the cascaded CurrentTab and so decide which tab is marked active.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;


namespace Allanor.WaveManager.Client.Components.ChartComponents
{

    public class ChartTab : ComponentBase
    {

        [CascadingParameter]
        public EChartTab CurrentTab { get; set; }

        [Parameter]
        public RenderFragment? ChildContent { get; set; }

        [Parameter]
        public string? Class { get; set; }

        [Parameter]
        public EChartTab TabLink { get; set; }

        [Parameter]
        public EventCallback<EChartTab> SetPageCallback { get; set; }
        
        /// <summary>
        /// Yields 'active' only when the cascaded tab equals this tab's link. It is joined to Class
        /// with a space, so a null Class leaves 'active ' or a single space.
        /// </summary>
        private String? _isActive => CurrentTab == TabLink ? "active" : "" ;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "li");
            builder.AddAttribute(1, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetPageCallback.InvokeAsync(TabLink)));
            builder.AddAttribute(2, "class", _isActive + " " + Class);
            builder.AddContent(3, ChildContent);
            builder.CloseElement();
        }

        [Inject]
        IJSRuntime JSRuntime { get; set; } = default!;

    } 

}
