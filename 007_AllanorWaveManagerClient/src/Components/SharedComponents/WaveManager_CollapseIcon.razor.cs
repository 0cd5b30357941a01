/*
 * Renders a clickable header with a chevron icon and a collapsible content area whose open state
 * lives in _isOpen. IconDeployOnly decides whether a click anywhere on the header toggles the
 * state or only a click on the icon. The open state adds CSS classes that expand the content
 * through a max-height transition.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Components.SharedComponents
{
    public class CollapseIconComponent : ComponentBase
    {
        [Parameter]
        public bool BeginOpen { get; set; }
        [Parameter]
        public RenderFragment? Title { get; set; }
        [Parameter]
        public RenderFragment? ChildContent { get; set; }
        [Parameter]
        public string ClassContent { get; set; }
        [Parameter]
        public bool IconDeployOnly { get; set; }
        [Inject]
        private IJSRuntime JSRuntime { get; set; }
        private bool _isOpen { get; set; }

        /// <summary>
        /// The initial state is read from BeginOpen once; later changes to BeginOpen do not open or
        /// close the panel.
        /// </summary>
        protected override void OnInitialized()
        {
            _isOpen = BeginOpen;
            base.OnInitialized();
        }
        private void onIconClicked(MouseEventArgs e)
        {
            _isOpen = !_isOpen;
            StateHasChanged();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "blazcollapse-bottom");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "simple-collapse");
            // Icon clicks also bubble up to this header handler, and the two handlers test
            // IconDeployOnly in opposite ways, so exactly one of them toggles per click: the
            // header handler when IconDeployOnly is false, the icon handler when it is true.
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) =>
            {
                if (!IconDeployOnly)
                {
                    onIconClicked(e);
                }
            }));
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "style", "white-space:nowrap;");
            builder.AddAttribute(7, "class", "d-flex align-items-center");
            builder.OpenElement(8, "i");
            builder.AddAttribute(9, "class", "v-center l-float fas fa-angle-right icon-toggler " + (_isOpen ? "open-b" : ""));
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) =>
            {
                if (IconDeployOnly)
                {
                    onIconClicked(e);
                }
            }));
            builder.AddAttribute(11, "style", "margin-right:10px");
            builder.CloseElement();
            builder.AddMarkupContent(12, "\r\n            ");
            builder.AddContent(13, Title);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(14, "\r\n    ");
            builder.OpenElement(15, "div");
            // ClassContent is inserted as given, so a null value adds only spaces.
            builder.AddAttribute(16, "class", "blazcollapse blazcollapse-content-b " + ClassContent + " " + (_isOpen ? "blazcollapse-show-b" : ""));
            builder.AddContent(17, ChildContent);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(18, "\r\n");
            // Closed content has max-height 0 and hidden overflow; open content grows to
            // max-height 1080px with visible overflow, and the 0.3s transition animates the
            // change.
            builder.AddMarkupContent(19, "<style>\r\n\r\n    .blazcollapse-bottom {\r\n        display: flex;\r\n        flex-direction: column !important;\r\n    }\r\n    .blazcollapse-content-b {\r\n        overflow: hidden;\r\n        max-height: 0;\r\n        transition: max-height 0.3s ease-in-out;\r\n    }\r\n\r\n    .blazcollapse-show-b {\r\n        overflow: visible;\r\n        max-height: 1080px;\r\n/*        transition: max-height 0.3s ease-in-out;*/\r\n    }\r\n</style>");
        }
    }
}
