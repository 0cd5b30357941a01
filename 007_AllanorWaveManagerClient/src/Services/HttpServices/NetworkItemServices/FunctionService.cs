/*
 * Provides client access to the function list for product-level queries and to per-function API
 * data. The SSID and channel queries first refresh the inherited cache, then filter the cached
 * functions by product and collapse them into distinct values. The association and mesh-link reads
 * go straight to the API with a function id and turn a null payload into an empty array. The chart
 * color update sends a PUT and hands back the server's response, or null when the status is not a
 * success.
 */
using Allanor.WaveManager.Client.Extensions;
using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.DTO.Tools;
using Allanor.WaveManager.Shared.SignalR.ServerServiceToClientsSignals;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Blazored.LocalStorage;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices
{
    /// <summary>
    /// Class which represents the service associated with the Function entity
    /// </summary>
    public class FunctionService : BaseCachedEnumerableHttpService<FunctionDTO, FunctionUpdatedServerSignal, FunctionUpdatedWebAssemblySignal>
    {

        /// <summary>
        /// Root path for every request this service builds; the other routes append segments to it.
        /// </summary>
        public static string API_URL => "api/function";
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="http">http client to manipulate api</param>
        public FunctionService(IHttpClientFactory http, SignalManager signalManager, ILogger<FunctionService> logger)
        : base(http, signalManager, logger)
        {
        }


        /// <inheritdoc/>
        public override string GetApiUrl() { return API_URL; }

        /// <summary>
        /// Issue function entities HTTP GET request
        /// return a list of string with all the different ssids for given product
        /// </summary>
        public async Task<List<string>> GetProductSsidsAsync(string productId)
        {
            // Refresh runs before filtering so the SSID list reflects the latest cached function
            // data rather than a stale snapshot.
            await this.RefreshCacheAsync();
            // String == is ordinal and case-sensitive, so a product id differing only by case
            // matches nothing.
            var functions = await GetFilteredItemsAsync(pred => pred.ProductId == productId);

            // Values keep the order of first appearance; functions with Ssid "A", "B", "A" give
            // ["A", "B"].
            List<string> ssids = new List<string>();
            // A product with no functions skips the loop and returns an empty list, never null.
            if (functions.Any())
            {
                foreach (var function in functions)
                {
                    // List.Contains accepts null, so a null Ssid can be added once like any other
                    // value.
                    if (!ssids.Contains(function.Ssid))
                    {
                        ssids.Add(function.Ssid);
                    }
                }
            }
            return ssids;
        }

        /// <summary>
        /// Issue function entities HTTP GET request
        /// return a list of all the different channels for given product
        /// </summary>
        public async Task<List<int>> GetProductChannelsAsync(string productId)
        {
            // Same refresh-then-filter order as the SSID query, so both lists come from the same
            // cache state.
            await this.RefreshCacheAsync();
            var functions = await GetFilteredItemsAsync(pred => pred.ProductId == productId);

            List<int> channels = new List<int>();
            if (functions.Any())
            {
                foreach (var function in functions)
                {
                    // Functions without a channel are skipped; channels 6, null, 11, 6 give [6,
                    // 11].
                    if (function.Channel.HasValue)
                    {
                        if (!channels.Contains(function.Channel.Value))
                        {
                            channels.Add(function.Channel.Value);
                        }
                    }
                }
            }
            return channels;
        }



        /// <summary>
        /// Reads the current associations of one function directly from the API, bypassing the
        /// cache.
        /// </summary>
        public async Task<CurrentAssociationDTO[]> GetAllCurrentAssociationsAPI(int functionId)
        {
            var data = await _http.GetClientWithAuth().GetFromJsonSafeAsync<CurrentAssociationDTO[]>($"{this.GetApiUrl()}/{functionId}/CurrentAssociation");
            // A null payload becomes an empty array, so callers can iterate without a null check.
            if (data == null)
                data = new CurrentAssociationDTO[0];
            return data;
        }



        /// <summary>
        /// Get All CurrentMeshes from generic BaseHttpService
        /// </summary>
        public async Task<CurrentMeshLinkDTO[]> GetAllCurrentMeshesAPI(int functionId)
        {
            // Reads mesh links per function from the API; like associations, they are not cached
            // here.
            var data = await _http.GetClientWithAuth().GetFromJsonSafeAsync<CurrentMeshLinkDTO[]>($"{this.GetApiUrl()}/{functionId}/CurrentMeshLink");
            if (data == null)
                data = new CurrentMeshLinkDTO[0];
            return data;
        }


        /// <summary>
        /// Function PUT Api
        /// </summary>
        /// <param name="functionId"></param>
        /// <param name="chartcolor">HTML type of color color</param>
        public async Task<UpdateOperationResponseDTO?> UpdateFunctionColorAPI(int functionId, string chartcolor)
        {
            // The request body carries only the id and the new color string, which is passed
            // through unchanged.
            ChartColorFunctionRequestDTO dto = new ChartColorFunctionRequestDTO
            {
                Id = functionId,
                ChartColor = chartcolor
            };

            var result = await _http.GetClientWithAuth().PutAsJsonAsync(this.GetApiUrl() + $"/ChartColor", dto);
            // On a non-success status the body is not read and the method returns null; on success
            // the deserialized body is returned and may itself be null if the server sent JSON
            // null.
            if (result.IsSuccessStatusCode)
            {
                var response = (await result.Content.ReadFromJsonAsync<UpdateOperationResponseDTO>());
                return response;
            }
            return null;
        }
    }
}
