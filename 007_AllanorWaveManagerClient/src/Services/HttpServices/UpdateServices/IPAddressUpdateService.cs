/*
 * Posts a batch IP address update request to the IPAddress sub-path of the update endpoint and
 * returns the server's creation result. Unlike the sibling update services, it does not override
 * OnHubConnectionUpdated, so the handler inherited from UpdateService runs on hub reconnects.
 */
using Allanor.WaveManager.Client.Extensions;
using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.DTO.Updates;
using Blazored.LocalStorage;
using Microsoft.Extensions.Logging;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Client.Services.HttpServices.UpdateServices
{
    public class IPAddressUpdateService : UpdateService
    {        
        public IPAddressUpdateService(IHttpClientFactory Http, SignalManager signalManager, ILogger<UpdateService> logger) : base(Http, signalManager, logger) { }

        /// <summary>
        /// The DTO is sent as the JSON body through the authenticated client, and callers must
        /// check the result for null.
        /// </summary>
        public async Task<CreateMultipleOperationResponseDTO?> CreateIPAddressUpdatesAPI(MultipleLocalIPAddressUpdateRequestDTO dto)
        {
            var response = await _http.GetClientWithAuth().PostAsJsonAsync($"{GetApiUrl()}/IPAddress", dto);
            // Like the sibling services, this line awaits the body read;
            // returns null on failure.
            return response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<CreateMultipleOperationResponseDTO>() : null;
        }
    }
}
