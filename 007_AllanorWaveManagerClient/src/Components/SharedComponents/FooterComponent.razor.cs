using System;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Components.SharedComponents
{
    public class FooterComponent : ComponentBase
    {

        #region Injections
        [Inject] private IStringLocalizer<FooterComponent> _localize { get; set; }
        [Inject] private IJSRuntime JSRuntime { get; set; }

        #endregion

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "footer");
            builder.AddAttribute(1, "class", "main-footer");
            builder.AddMarkupContent(2, "<div class=\"float-right d-none d-sm-inline\">\r\n        ALLANOR\r\n    </div>\r\n    \r\n    ");
            builder.OpenElement(3, "strong");
            builder.AddContent(4, "Copyright © ");
            builder.AddMarkupContent(5, "<a href=\"https://www.allanor.example/\">ALLANOR</a> ");
            // Read from the local clock on every render, so the year follows the machine running
            // the component.
            builder.AddContent(6, DateTime.Now.Year);
            builder.AddContent(7, ".");
            builder.CloseElement();
            builder.AddContent(8, " ");
            // The English text is the localizer key and is shown as-is when no translation is
            // found.
            builder.AddContent(9, _localize["All rights reserved."].Value);
            builder.CloseElement();
        }
        
    }
    
}
