/*
 * Reads whole lists of DTO items from the endpoint each subclass names through GetApiUrl, with no
 * cache, so every read, filtered or not, makes its own authenticated GET to the server.
 */
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.Extensions;
using Microsoft.Extensions.Logging;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Client.Services.HttpServices
{
    public abstract class BaseOnDemandEnumerableHttpService<DTO> : BaseOnDemandHttpService, IBaseHttpService
        where DTO : class
    {
        public BaseOnDemandEnumerableHttpService(IHttpClientFactory http, ILogger logger) : base(http, logger)
        {
        }

        /// <summary>
        /// A null URL falls back to an empty path and a null result becomes an empty array, so
        /// callers never receive null.
        /// </summary>
        public async Task<DTO[]> GetAllItemsAPI()
        {
            return await _http.GetClientWithAuth().GetFromJsonSafeAsync<DTO[]>(GetApiUrl() ?? "") ?? [];
        }

        /// <summary>
        /// Uncached, so the whole list is read from the server and filtered here.
        /// </summary>
        public async Task<DTO[]> GetFilteredItemsAsync(Func<DTO, bool> predicate)
        {
            // An empty server list yields an empty array here too.
            return (await GetAllItemsAPI()).Where(predicate).ToArray();
        }
    }
}
