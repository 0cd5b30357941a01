/*
 * Serves the notification setting as one cached item and adds a query for the server's SMTP
 * connection status. That status is fetched from the server on every call, not taken from the
 * cache.
 */
using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.DTO.Tools;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.SignalR.ServerServiceToClientsSignals;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;

namespace Allanor.WaveManager.Client.Services.HttpServices.SettingServices
{
    public class NotificationSettingService : BaseCachedUnitaryHttpService<NotificationSettingDTO, NotificationSettingUpdatedServerSignal, NotificationSettingUpdatedWebAssemblySignal>
    {
        public static string API_URL { get { return "api/notificationsetting"; } }

        public NotificationSettingService(
            IHttpClientFactory http,
            SignalManager signalManager,
            ILogger<NotificationSettingService> logger)
            : base(http, signalManager, logger)
        {

        }
        public override string GetApiUrl()
        {
            return API_URL;
        }

        /// <summary>
        /// Never returns null: when the fetch gives null, a default-constructed status DTO is
        /// returned instead, so a failed fetch looks the same as a default status.
        /// </summary>
        public async Task<SmtpConnectionStatusResponseDTO> GetSmtpConnectionStatus()
        {
            var connectionStatus = await _http.GetClientWithAuth().GetFromJsonSafeAsync<SmtpConnectionStatusResponseDTO>(GetApiUrl() + "/SmtpConnectionStatus") ?? new SmtpConnectionStatusResponseDTO();
            return connectionStatus;
        }
    }
}
