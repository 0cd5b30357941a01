/*
 * Plugs the discovery setting resource into the cached single-item HTTP base: the type arguments
 * choose the DTO and the update signals, and GetApiUrl gives the route.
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
    public class DiscoverySettingService : BaseCachedUnitaryHttpService<DiscoverySettingDTO, DiscoverySettingUpdatedServerSignal, DiscoverySettingUpdatedWebAssemblySignal>
    {
        public static string API_URL { get { return "api/DiscoverySetting"; } }
        public DiscoverySettingService(
            IHttpClientFactory http,
            SignalManager signalManager,
            ILogger<DiscoverySettingService> logger)
            : base(http, signalManager, logger)
        {
        }

        /// <summary>
        /// The route keeps the casing of API_URL, "api/DiscoverySetting", unlike the lowercase
        /// routes of most sibling services.
        /// </summary>
        public override string GetApiUrl()
        {
            return API_URL;
        }
    }
}
