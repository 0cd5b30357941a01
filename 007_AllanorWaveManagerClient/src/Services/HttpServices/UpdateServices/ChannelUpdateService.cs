/*
 * Posts a channel update request to the "/Channel" route under the API root inherited from
 * UpdateService. The server's multiple-creation response is returned on success and null on any
 * other status.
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
    /// Class which represents the service associated with the Channels Update entity
    /// </summary>
    public class ChannelUpdateService : UpdateService
    {

        /// <summary>
        /// The logger is typed to the base UpdateService and passed straight through, together with
        /// the signal manager.
        /// </summary>
        public ChannelUpdateService(IHttpClientFactory Http, SignalManager signalManager, ILogger<UpdateService> logger) : base(Http, signalManager, logger)
        {
        }


        /// <summary>
        /// Post API of Channel Update entity
        /// </summary>
        /// <param name="dto">data transfer object</param>
        public async Task<CreateMultipleOperationResponseDTO?> CreateChannelUpdatesAPI(UpdateChannelRequestDTO dto)
        {
            // The path comes from the base GetApiUrl with "/Channel" appended, and the request
            // body is the DTO serialized as JSON.
            var result = await _http.GetClientWithAuth().PostAsJsonAsync(this.GetApiUrl() + $"/Channel", dto);
            if (result.IsSuccessStatusCode)
            {
                var response = (await result.Content.ReadFromJsonAsync<CreateMultipleOperationResponseDTO>());
                return response;
            }
            // Null tells callers the server answered with a failing status; an exception from the
            // call is not caught here.
            return null;
        }


    }
}
