using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.SignalR.ServerServiceToClientsSignals;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Blazored.LocalStorage;
using Microsoft.Extensions.Logging;
using System.Net.Http;

namespace Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices
{
    /// <summary>
    /// Class which represents the service associated with the GpsElement entity
    /// </summary>
    public class GpsElementService : BaseCachedEnumerableHttpService<GpsElementDTO, ElementUpdatedServerSignal, ElementUpdatedWebAssemblySignal>
    {
        /// <summary>
        /// Shares the element update signals, so any element change can refresh this cache.
        /// </summary>
        public static string API_URL => "api/element/gps";
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="http">http client to manipulate api</param>
        public GpsElementService(IHttpClientFactory http, SignalManager signalManager, ILogger<GpsElementService> logger)
        : base(http, signalManager, logger)
        {
        }


        /// <inheritdoc/>
        public override string GetApiUrl() { return API_URL; }
    }
}
