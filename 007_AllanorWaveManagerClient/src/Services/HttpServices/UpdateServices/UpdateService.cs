/*
 * Keeps updates as a cached collection at api/update and adds two retry calls. The web server,
 * wireless element and wireless interface update services inherit this route, cache and retry
 * calls, and each adds its own creation endpoint. Both retry calls PUT to the server and read a
 * multiple-operation response, returning null on a non-success status.
 */
using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Multiple;
using Allanor.WaveManager.Shared.DTO.Updates;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.SignalR.ServerServiceToClientsSignals;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;
using System.Text.Json;

namespace Allanor.WaveManager.Client.Services.HttpServices.UpdateServices
{
    public class UpdateService : BaseCachedEnumerableHttpService<UpdateDTO, UpdateUpdatedServerSignal, UpdateUpdatedWebAssemblySignal>
    {
        public static string API_URL { get { return "api/update"; } }
        public UpdateService(IHttpClientFactory http, SignalManager signalManager, ILogger<UpdateService> logger) : base(http, signalManager, logger)
        {
        }

        public override string GetApiUrl()
        {
            return API_URL;
        }

        /// <summary>
        /// The ids are wrapped in a MultipleItemRequestDTO and sent to the Retry/Multiple
        /// sub-route, so only the listed updates are named in the request.
        /// </summary>
        public async Task<UpdateMultipleOperationResponseDTO?> RetryMultipleUpdatesAPI(string[] updateIds)
        {
            var response = await _http.GetClientWithAuth().PutAsJsonAsync(GetApiUrl() + "/Retry/Multiple", new MultipleItemRequestDTO()
            {
                ItemIds = updateIds
            });
            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadFromJsonAsync<UpdateMultipleOperationResponseDTO>();
            }
            return null;
        }

        public async Task<UpdateMultipleOperationResponseDTO?> RetryAllUpdatesAPI()
        {
            // No ids are sent; the request body is just the JSON number 0.
            var response = await _http.GetClientWithAuth().PutAsJsonAsync(GetApiUrl() + "/Retry", 0);
            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadFromJsonAsync<UpdateMultipleOperationResponseDTO>();
            }
            return null;
        }
    }


}
