/*
 * Sends a discovery request to the server and returns the discovered products as an array, reusing
 * the endpoint and HTTP client plumbing of BaseOnDemandHttpService.
 */
using Allanor.WaveManager.Client.Services.HttpServices.RecordServices;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.Extensions;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;

namespace Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices
{
    public class DiscoveryService : BaseOnDemandHttpService
    {
        public static string API_URL { get { return "api/Discovery"; } }
        public DiscoveryService(IHttpClientFactory http, ILogger<CellularElementRecordService> logger)
            : base(http, logger) { }

        public override string GetApiUrl()
        {
            return API_URL;
        }

        public async Task<DiscoveredProductDTO[]> GetDiscoveredProductsAPI(DiscoveryRequestDTO discoveryRequestDTO)
        {
            // The request DTO is serialized as the JSON body of a POST to api/Discovery, using the
            // client returned by GetClientWithAuth.
            var response = await _http.GetClientWithAuth().PostAsJsonAsync(GetApiUrl(), discoveryRequestDTO);
            DiscoveredProductDTO[] list;
            if (response.IsSuccessStatusCode)
            {
                list = await response.Content.ReadFromJsonAsync<DiscoveredProductDTO[]>();
            }
            else
            {
                // A non-success status yields an empty array rather than null, so callers can
                // iterate the result without a null check.
                list = [];
            }
            return list;
        }
    }
}
