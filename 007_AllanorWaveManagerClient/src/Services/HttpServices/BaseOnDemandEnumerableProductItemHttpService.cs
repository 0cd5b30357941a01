/*
 * Adds reads for single product items and for a product's items to the uncached list service: a
 * GET by numeric id under the endpoint URL, and a POST to its filtered sub-path that lets the
 * server do the filtering.
 */
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.Extensions;
using Microsoft.Extensions.Logging;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Client.Services.HttpServices
{
    public abstract class BaseOnDemandEnumerableProductItemHttpService<DTO> : BaseOnDemandEnumerableHttpService<DTO>
        where DTO : class
    {
        public BaseOnDemandEnumerableProductItemHttpService(IHttpClientFactory http, ILogger logger) : base(http, logger)
        {
        }

        /// <summary>
        /// Yields null when the safe GET returns nothing; a null URL gives the relative path
        /// "/{itemId}".
        /// </summary>
        public async Task<DTO?> GetProductItemAPI(int itemId)
        {
            return await _http.GetClientWithAuth().GetFromJsonSafeAsync<DTO>($"{GetApiUrl()}/{itemId}");
        }

        public async Task<DTO[]> GetFilteredProductItemsAPI(string productId)
        {
            var response = await _http.GetClientWithAuth().PostAsJsonAsync($"{GetApiUrl()}/filtered", new FilteredProductItemRequestDTO() { ProductId = productId});
            // Only a success status reads the body; any other status returns an empty array.
            return response.IsSuccessStatusCode ? (await response.Content.ReadFromJsonAsync<DTO[]>())! : [];
        }
    }
}
