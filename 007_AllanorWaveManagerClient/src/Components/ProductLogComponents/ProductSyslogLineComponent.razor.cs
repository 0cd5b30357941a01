/*
 * Component that receives one syslog view model from its parent and has the JavaScript runtime
 * injected.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Allanor.WaveManager.Client.Components.ProductLogComponents.ViewModels;

namespace Allanor.WaveManager.Client.Components.ProductLogComponents
{
    public partial class ProductSyslogLineComponent : ComponentBase
    {
        /// <summary>
        /// Set by the parent component through a Blazor parameter.
        /// </summary>
        [Parameter]
        public SyslogVM SyslogVM { get; set; }

        /// <summary>
        /// Resolved by dependency injection when the component is created.
        /// </summary>
        [Inject]
        private IJSRuntime JSRuntime { get; set; }
    }
}
