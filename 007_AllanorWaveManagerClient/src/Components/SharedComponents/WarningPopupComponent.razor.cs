/*
 * Shows a warning dialog built from plain elements and an inline style block, and closes it
 * through the cascaded Blazored modal instance. The dialog markup appears only when PopupMessage
 * is non-empty. WarningMessage forms the title and CloseButtonText labels the footer button. Both
 * the header × button and the footer button call CloseAsync, which closes the surrounding modal
 * rather than hiding the markup itself. The style block is emitted on every render, whether or not
 * the dialog is.
 */
using Blazored.Modal;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Client.Components.SharedComponents
{
    public class WarningPopupComponent : ComponentBase
    {
        /// <summary>
        /// Supplied by Blazored.Modal when this component is shown as modal content; CloseAsync
        /// needs it to be set.
        /// </summary>
        [CascadingParameter]
        BlazoredModalInstance _blazoredModalInstance { get; set; }

        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        [Parameter]
        public string? PopupMessage { get; set; }
        [Parameter]
        public string? WarningMessage { get; set; }
        [Parameter]
        public string? CloseButtonText { get; set; }
        [Parameter]
        public EventCallback ClosePopup { get; set; }

        /// <summary>
        /// Closes the hosting modal; outside a Blazored modal the cascaded instance is null and
        /// this call fails.
        /// </summary>
        private async Task CloseAsync()
        {
            await _blazoredModalInstance.CloseAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // A null or empty PopupMessage renders no dialog at all, only the style element below.
            if (!string.IsNullOrEmpty(PopupMessage))
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "custom-modal-overlay");
                builder.OpenElement(2, "div");
                builder.AddAttribute(3, "class", "custom-modal-dialog");
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "custom-modal-content");
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "custom-modal-header");
                builder.OpenElement(8, "h5");
                builder.AddAttribute(9, "class", "custom-modal-title");
                // The title text goes into the header's h5.
                builder.AddContent(10, WarningMessage);
                builder.CloseElement();
                builder.AddMarkupContent(11, "\r\n                    ");
                builder.OpenElement(12, "button");
                builder.AddAttribute(13, "type", "button");
                builder.AddAttribute(14, "class", "close");
                // The × button and the footer button share this same close handler.
                builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
                builder.AddMarkupContent(16, "<span>&times;</span>");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(17, "\r\n                ");
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "custom-modal-body");
                builder.OpenElement(20, "p");
                builder.AddContent(21, PopupMessage);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(22, "\r\n                ");
                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "class", "custom-modal-footer");
                builder.OpenElement(25, "button");
                builder.AddAttribute(26, "type", "button");
                builder.AddAttribute(27, "class", "btn btn-primary");
                builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
                builder.AddContent(29, CloseButtonText);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            // The overlay covers the whole viewport with a half-transparent backdrop at z-index
            // 1050 and centres a dialog at most 500px wide, or 90% of the width on narrower
            // screens. The style element is not scoped, so its .close and .btn-primary rules apply
            // to every matching element on the page while this component is rendered.
            builder.AddMarkupContent(30, "<style>\r\n    .custom-modal-overlay {\r\n        display: flex;\r\n        align-items: center;\r\n        justify-content: center;\r\n        position: fixed;\r\n        top: 0;\r\n        left: 0;\r\n        width: 100%;\r\n        height: 100vh;\r\n        z-index: 1050;\r\n        background-color: rgba(0, 0, 0, 0.5);\r\n    }\r\n\r\n    .custom-modal-dialog {\r\n        max-width: 500px;\r\n        margin: 0 auto;\r\n        width: 90%;\r\n        display: flex;\r\n        flex-direction: column;\r\n    }\r\n\r\n    .custom-modal-content {\r\n        border-radius: 10px;\r\n        box-shadow: 0 5px 15px rgba(0, 0, 0, 0.5);\r\n        background-color: #ffffff;\r\n        position: relative;\r\n    }\r\n\r\n    .custom-modal-header {\r\n        background-color: #ffffff;\r\n        border-bottom: 1px solid #b8daff;\r\n        color: #004085;\r\n        padding: 15px;\r\n        display: flex;\r\n        align-items: center;\r\n        justify-content: space-between;\r\n        border-top-left-radius: 10px;\r\n        border-top-right-radius: 10px;\r\n    }\r\n\r\n    .custom-modal-title {\r\n        font-weight: bold;\r\n        color: #ff4500;\r\n        margin: 0;\r\n    }\r\n\r\n    .custom-modal-body {\r\n        padding: 20px;\r\n        background-color: #ffffff;\r\n    }\r\n\r\n    .custom-modal-footer {\r\n        padding: 15px;\r\n        background-color: #ffffff;\r\n        border-top: 1px solid #d1e7ff;\r\n        display: flex;\r\n        justify-content: flex-end;\r\n        border-bottom-left-radius: 10px;\r\n        border-bottom-right-radius: 10px;\r\n    }\r\n\r\n    .close {\r\n        background: none;\r\n        border: none;\r\n        font-size: 1.5rem;\r\n        line-height: 1;\r\n        cursor: pointer;\r\n        padding: 0;\r\n        margin: 0;\r\n        color: blue;\r\n    }\r\n\r\n        .close:hover {\r\n            color: #f00;\r\n        }\r\n\r\n    .btn-primary {\r\n        background-color: #007bff;\r\n        border-color: #007bff;\r\n        color: #fff;\r\n        padding: 8px 16px;\r\n        border-radius: 5px;\r\n    }\r\n\r\n        .btn-primary:hover {\r\n            background-color: #0056b3;\r\n            border-color: #004085;\r\n        }\r\n\r\n\r\n</style>");
        }
    }
}
