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
    /// Class which represents the service associated with the Network entity
    /// </summary>
    public class NetworkService : BaseCachedEnumerableHttpService<NetworkDTO, NetworkUpdatedServerSignal, NetworkUpdatedWebAssemblySignal>
    {
        /// <summary>
        /// Relative path for the network list, cached and refreshed by the enumerable base service.
        /// </summary>
        public static string API_URL => "api/network";
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="http">http client to manipulate api</param>
        public NetworkService(IHttpClientFactory http, SignalManager signalManager, ILogger<NetworkService> logger)
        : base(http, signalManager, logger)
        {
        }


        /// <inheritdoc/>
        public override string GetApiUrl() { return API_URL; }
    }
}
