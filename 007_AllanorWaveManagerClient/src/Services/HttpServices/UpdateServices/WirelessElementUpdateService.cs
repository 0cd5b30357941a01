/*
 * Adds creation of wireless element updates to UpdateService by posting a filter request as JSON
 * to the WirelessElement sub-route of api/update. It also turns off hub connection handling for
 * this service.
 */
using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Updates;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.SignalR.ServerServiceToClientsSignals;
using Blazor.Extensions.Canvas.Canvas2D;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;
using System.Text.Json;

namespace Allanor.WaveManager.Client.Services.HttpServices.UpdateServices
{
    public class WirelessElementUpdateService : UpdateService
    {
        public WirelessElementUpdateService(IHttpClientFactory Http, SignalManager signalManager, ILogger<UpdateService> logger) : base(Http, signalManager, logger)
        {
        }

        /// <summary>
        /// Returns at once, so the base reaction to hub connection changes does not run for this
        /// subclass.
        /// </summary>
        public override async void OnHubConnectionUpdated(object? sender, EventArgs e)
        {
            return;
        }

        public async Task<CreateMultipleOperationResponseDTO?> CreateWirelessElementUpdatesAPI(SharedFilteredWirelessElementUpdateRequestDTO dto)
        {
            // A non-success status yields null; the response body is read only on success.
            var response = await _http.GetClientWithAuth().PostAsJsonAsync(GetApiUrl() + "/WirelessElement", dto);
            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadFromJsonAsync<CreateMultipleOperationResponseDTO>();
            }
            return null;
        }
    }
}
