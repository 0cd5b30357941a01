/*
 * Posts an SSID update request to the "/ssid/" route under the API root inherited from
 * UpdateService. On success it returns the deserialized multiple-creation response; on a failing
 * status it returns null.
 */
using Allanor.WaveManager.Client.Extensions;
using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Updates;
using Microsoft.Extensions.Logging;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Client.Services.HttpServices.UpdateServices
{
    /// <summary>
    /// Class which represents the service associated with the Ssid Update entity
    /// </summary>
    public class SsidUpdateService : UpdateService
    {

        /// <summary>
        /// All constructor arguments go unchanged to UpdateService, which supplies the HTTP client
        /// field and the API root.
        /// </summary>
        public SsidUpdateService(IHttpClientFactory Http, SignalManager signalManager, ILogger<UpdateService> logger) : base(Http, signalManager, logger)
        {
        }


        /// <summary>
        /// Post API of Ssid Update entity
        /// </summary>
        /// <param name="dto">data transfer object</param>
        public async Task<CreateMultipleOperationResponseDTO?> CreateSsidUpdatesAPI(UpdateSsidRequestDTO dto)
        {
            // The route keeps a trailing slash after "ssid", unlike the "/Channel" route of the
            // channel update service.
            var result = await _http.GetClientWithAuth().PostAsJsonAsync(this.GetApiUrl() + $"/ssid/", dto);
            if (result.IsSuccessStatusCode)
            {
                var response = (await result.Content.ReadFromJsonAsync<CreateMultipleOperationResponseDTO>());
                return response;
            }
            // Null means a failing status; exceptions from sending or reading are not caught and
            // reach the caller.
            return null;
        }


    }
}
