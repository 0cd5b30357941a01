using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.SignalR.ServerServiceToClientsSignals;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Blazored.LocalStorage;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Client.Services.HttpServices.SettingServices
{
    /// <summary>
    /// Class which represents the service associated with the Interface entity
    /// </summary>
    public class InterfaceService : BaseCachedEnumerableHttpService<InterfaceDTO, InterfaceUpdatedServerSignal, InterfaceUpdatedWebAssemblySignal>
    {
        public static string API_URL => "api/interface";
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="http">http client to manipulate api</param>
        public InterfaceService(IHttpClientFactory http, SignalManager signalManager, ILogger<InterfaceService> logger)
        : base(http, signalManager, logger)
        {
        }


        /// <inheritdoc/>
        public override string GetApiUrl() { return API_URL; }

        /// <summary>
        /// Issue an interface entities HTTP GET request
        /// return a boolean indicating if there is at least one enabled interface among all interfaces
        /// </summary>
        /// <returns>the boolean result</returns>
        public async Task<bool> HasAtLeastOneEnabledInterfaceAsync()
        {
            // The cache is refreshed first so the answer reflects the latest interface list rather
            // than stale cached data.
            await RefreshCacheAsync();
            // Returns false when the cache is empty, meaning no interfaces at all count as none
            // enabled.
            return _cache.Any(itf => itf.IsEnabled);
        }
    }
}
