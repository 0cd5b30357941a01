/*
 * Serves the collect setting as one cached item and also reports whether the server's MQTT
 * connection is up. When the hub connection changes, it clears and reloads the cached setting,
 * asks the server for the MQTT state, and publishes that state as a WebAssembly signal for the
 * rest of the client.
 */
using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.SignalR.ServerServiceToClientsSignals;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;

namespace Allanor.WaveManager.Client.Services.HttpServices.SettingServices
{
    public class CollectSettingService : BaseCachedUnitaryHttpService<CollectSettingDTO, CollectSettingUpdatedServerSignal, CollectSettingUpdatedWebAssemblySignal>
    {
        public static string API_URL { get { return "api/collectsetting"; } }
        public CollectSettingService(
            IHttpClientFactory http,
            SignalManager signalManager,
            ILogger<CollectSettingService> logger)
            : base(http, signalManager, logger)
        {

        }
        public override string GetApiUrl()
        {
            return API_URL;
        }

        /// <summary>
        /// This is async void, so the event raiser does not wait for it, and exceptions from these
        /// awaits are not returned to the raiser. A null state, which comes from a failed request,
        /// is published as disconnected.
        /// </summary>
        public override async void OnHubConnectionUpdated(object? sender, EventArgs e)
        {
            ResetCache();
            await RefreshCacheAsync();
            var state = await GetMqttConnectionState();
            _signalManager.PublishWebAssemblySignal(new MqttConnectionStateUpdatedServerSignal()
            {
                IsConnected = state?.IsConnected ?? false
            });
        }

        public async Task<MqttConnectionStateDTO?> GetMqttConnectionState()
        {
            // The sub-route hangs off this service's route, giving
            // api/collectsetting/MqttConnectionState; any non-success status gives null rather
            // than an exception.
            var response = await _http.GetClientWithAuth().GetAsync(GetApiUrl() + "/MqttConnectionState");
            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadFromJsonAsync<MqttConnectionStateDTO>();
            }
            return null;
        }
    }
}
