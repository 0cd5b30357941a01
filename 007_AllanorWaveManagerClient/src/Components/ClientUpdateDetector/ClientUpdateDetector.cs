/*
 * Renders nothing; on initialization it calls a global JavaScript function,
 * registerForUpdateAvailableNotification, through JS interop.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Components.ClientUpdateDetector
{
    public class ClientUpdateDetector : ComponentBase
    {
        #region Injection
        [Inject]
        private IJSRuntime _jsRuntime { get; set; }

        #endregion

        #region Lifecycle
        protected override async Task OnInitializedAsync()
        {
            await RegisterForUpdateAvailableNotification();
        }
        #endregion

        #region Private methodes
        private async Task RegisterForUpdateAvailableNotification()
        {
            // The call passes no arguments and reads no result; the name must match the JavaScript
            // function exactly.
            await _jsRuntime.InvokeVoidAsync("registerForUpdateAvailableNotification");
        }

        #endregion
    }
}
