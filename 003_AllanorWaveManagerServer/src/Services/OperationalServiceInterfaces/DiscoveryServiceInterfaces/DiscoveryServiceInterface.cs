/*
 * Forwards discovered-product queries from this server to the worker service tied to an
 * application context, over HTTP. The target URL is built from the context's worker endpoint, the
 * fixed API prefix and an action name, and the request is posted as JSON. A non-success answer or
 * an empty body is turned into an empty list, so the caller receives a list in both of those
 * cases. Initialize, Start and Stop only write a debug log.
 */
using Allanor.WaveManager.Communication.Data.InterServiceRequests;
using Allanor.WaveManager.Communication.Data.InterServiceResponses;
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Data.Operational.DiscoveredProducts;
using Allanor.WaveManager.Shared.Extensions;
using System.Net.Http.Json;

namespace Allanor.WaveManager.Server.Services.OperationalServiceInterfaces.DiscoveryServiceInterfaces
{
    public class DiscoveryServiceInterface : IDiscoveryServiceInterface
    {
        private readonly ILogger<DiscoveryServiceInterface> _logger;
        private readonly HttpClient _httpClient;

        /// <summary>
        /// Place of this component in the lifecycle sequence; the other interfaces here use 1, 2, 5
        /// and 7.
        /// </summary>
        public int InitializationOrder => 8;
        public string Name => nameof(DiscoveryServiceInterface);
        public static string API_URL => "api/DiscoveryService";

        public DiscoveryServiceInterface(ILogger<DiscoveryServiceInterface> logger, IHttpClientFactory httpClientFactory)
        {
            _logger = logger;
            _httpClient = httpClientFactory.CreateClient();
        }

        public void Initialize()
        {
            _logger.LogDebug("Initialize DiscoveryServiceInterface");
        }

        public void Start()
        {
            _logger.LogDebug("Initialize DiscoveryServiceInterface");
        }

        public void Stop()
        {
            _logger.LogDebug("Initialize DiscoveryServiceInterface");
        }

        public string GetApiUrl()
        {
            return DiscoveryServiceInterface.API_URL;
        }

        /// <summary>
        /// Posts to {endpoint}/api/DiscoveryService/GetDiscoveredProducts and deserializes the body
        /// as a JSON array of products.
        /// </summary>
        public async Task<List<DiscoveredProduct>> GetDiscoveredProductsAsync(ApplicationContext applicationContext, GetDiscoveredProductsInterServiceRequest request)
        {
            _logger.LogDebug("CollectServiceInterface : Get Discovered Products");

            var response = await _httpClient.PostAsJsonSafeAsync(
                applicationContext.AssociatedWorkerServiceEndpointUrl + "/" +
                GetApiUrl() + "/GetDiscoveredProducts", request);

            // The property pattern also fails on a null response, so a null result and a non-2xx
            // status both fall through to the empty list below.
            if (response is { IsSuccessStatusCode: true })
            {
                var discoveredProducts = await response.Content.ReadFromJsonAsync<List<DiscoveredProduct>>();

                // A body of JSON null deserializes to null, and that also becomes an empty list
                // rather than null.
                return discoveredProducts ??
                       new List<DiscoveredProduct>();
            }

            return new List<DiscoveredProduct>();
        }
    }
}
