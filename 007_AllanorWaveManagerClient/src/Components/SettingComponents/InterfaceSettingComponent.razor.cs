/*
 * Shows the list of network interfaces and lets the user switch each one on or off. On first
 * render the service cache is refreshed and then read back, and the same refresh runs again
 * whenever an interface-updated signal arrives. Toggling an interface changes the item in place,
 * sends it to the server, and shows an error toast if the reply is missing or reports no update.
 */
using Allanor.WaveManager.Client.Services.HttpServices.SettingServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Microsoft.JSInterop;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Blazored.Toast.Services;
using Blazored.Modal.Services;

namespace Allanor.WaveManager.Client.Components.SettingComponents
{
    public partial class InterfaceSettingComponent
        : WMComponentBase, IListener<InterfaceUpdatedWebAssemblySignal>
    {
        #region dependency injection
        [Inject] private IToastService _toastService { get; set; }
        [Inject] private InterfaceService _interfaceService { get; set; }
        [Inject] private IStringLocalizer<InterfaceSettingComponent> _localize { get; set; }
        #endregion
        #region fields
        private IEnumerable<InterfaceDTO> _interfaceDTOs { get; set; }
        #endregion

        protected override async Task OnInitializedAsync()
        {
            await RefreshInterfaces();
        }

        /// <summary>
        /// The cache refresh must finish before the read so that the list reflects server state
        /// rather than stale cached items.
        /// </summary>
        private async Task RefreshInterfaces()
        {
            await _interfaceService.RefreshCacheAsync();
            _interfaceDTOs = await _interfaceService.GetAllItemsAsync();
        }

        /// <summary>
        /// Expects the event value to be a bool, as a checkbox gives; any other type makes the cast
        /// throw.
        /// </summary>
        private async Task OnInterfaceStatusChange(InterfaceDTO interfaceDTO, ChangeEventArgs eventArgs)
        {
            // The item is changed before the server answers, so a refused update leaves the new
            // value shown until the next refresh.
            interfaceDTO.IsEnabled = (bool)eventArgs.Value;
            UpdateOperationResponseDTO response = await _interfaceService.UpdateItemAPI(interfaceDTO);
            if (response != null)
            {
                if (!response.IsUpdated)
                {
                    _toastService.ShowError(response.ErrorMessage, Localize["An error was occured"]);
                }
            }
            else
            {
                _toastService.ShowError(_localize["No response from server"], _localize["An error has occurred"]);
            }
        }

        /// <summary>
        /// Called from the signal listener outside Blazor's event cycle, so StateHasChanged is
        /// needed to redraw the reloaded list.
        /// </summary>
        public async void Handle(InterfaceUpdatedWebAssemblySignal obj)
        {
            await RefreshInterfaces();

            StateHasChanged();
        }
    }
}
