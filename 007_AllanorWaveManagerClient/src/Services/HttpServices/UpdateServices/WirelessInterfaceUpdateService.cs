/*
 * Extends UpdateService with creation of wireless interface updates from a filter request posted
 * as JSON, and leaves hub connection changes unhandled for this service.
 */
using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Updates;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.SignalR.ServerServiceToClientsSignals;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;
using System.Text.Json;

namespace Allanor.WaveManager.Client.Services.HttpServices.UpdateServices
{
    public class WirelessInterfaceUpdateService : UpdateService
    {
        public WirelessInterfaceUpdateService(IHttpClientFactory Http, SignalManager signalManager, ILogger<UpdateService> logger) : base(Http, signalManager, logger)
        {
        }

        /// <summary>
        /// Overrides with an empty body, so hub connection changes skip the base handling here.
        /// </summary>
        public override async void OnHubConnectionUpdated(object? sender, EventArgs e)
        {
            return;
        }

        public async Task<CreateMultipleOperationResponseDTO?> CreateWirelessInterfaceUpdatesAPI(SharedFilteredWirelessInterfaceUpdateRequestDTO dto)
        {
            // This route keeps a trailing slash, giving api/update/WirelessInterface/, unlike the
            // wireless element route; a non-success status gives null.
            var response = await _http.GetClientWithAuth().PostAsJsonAsync(GetApiUrl() + "/WirelessInterface/", dto);
            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadFromJsonAsync<CreateMultipleOperationResponseDTO>();
            }
            return null;
        }
    }
}
