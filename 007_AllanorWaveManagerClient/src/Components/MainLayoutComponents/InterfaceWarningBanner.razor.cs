/*
 * Shows a warning banner whose one action takes the user to the network interface settings page.
 */
using Allanor.WaveManager.Client.Services;
using Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;
using global::Allanor.WaveManager.Shared.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Localization;

namespace Allanor.WaveManager.Client.Components.MainLayoutComponents
{
    public partial class InterfaceWarningBanner: ComponentBase
    {
        [Inject] private NavigationManager _navigationManager { get; set; }
        [Inject] private IStringLocalizer<InterfaceWarningBanner> _localize { get; set; }

        private void OnSwitchToInterfaceSettingClicked()
        {
            // The route segment is the integer value of ESettingPage.NetworkInterface, so
            // renumbering that enum changes the URL this link produces.
            _navigationManager.NavigateTo($"/setting/{(int)ESettingPage.NetworkInterface}");
        }
    }
}
