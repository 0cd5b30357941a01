/*
 * Shows how many notifications are still open. The count is loaded once on initialisation. It is
 * loaded again whenever a notification-updated signal arrives, and the component then re-renders.
 */
using Allanor.WaveManager.Client.Services.HttpServices.NotificationServices;
using Allanor.WaveManager.Shared.DTO.Notifications;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Allanor.WaveManager.Client.Components.NotificationComponents
{
    public partial class NotificationIndicatorComponent : WMComponentBase, IListener<NotificationUpdatedWebAssemblySignal>
    {
        [Inject]
        private NotificationService _notificationService { get; set; }
        private string _unreadNotificationNumber = string.Empty;

        protected override async Task OnInitializedAsync()
        {
            await RefreshNotificationIdicator();
            await base.OnInitializedAsync();
        }

        private async Task RefreshNotificationIdicator()
        {
            // Only notifications whose IsClosed is false are counted.
            var filteredNotifications = await _notificationService.GetFilteredItemsAsync(ntf => ntf.IsClosed == false);

            var notificationCount = filteredNotifications.Count();
            // A count of zero becomes string.Empty instead of "0", while 3 becomes "3".
            _unreadNotificationNumber = notificationCount > 0 ? notificationCount.ToString() : string.Empty;
        }

        /// <summary>
        /// The count is refreshed first and StateHasChanged runs after it, so the re-render shows
        /// the new number.
        /// </summary>
        public async void Handle(NotificationUpdatedWebAssemblySignal obj)
        {
            await RefreshNotificationIdicator();
            StateHasChanged();
        }
    }
}
