using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Updates;
using Allanor.WaveManager.Shared.Extensions;
using Blazored.LocalStorage;
using Microsoft.Extensions.Logging;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Client.Services.HttpServices.UpdateServices
{
    /// <summary>
    /// Posts shared firmware update requests and ignores hub reconnection.
    /// </summary>
    public class FirmwareUpdateService : UpdateService
    {
        public FirmwareUpdateService(IHttpClientFactory Http, SignalManager signalManager, ILogger<UpdateService> logger) : base(Http, signalManager, logger) { }
        /// <summary>
        /// Left empty on purpose: reconnecting does not reload anything here, since in-progress
        /// updates reach the device page by another route and a reload here would repeat that work.
        /// </summary>
        public override async void OnHubConnectionUpdated(object? sender, EventArgs e)
        {
            // Lorsque sur le même appareil la page Device et la page Firmware Update sont ouvertes (et donc les 2 services instanciés), 
            // Lorsque cette seconde page est rechargée, le client se reconnecte et ce service requête les mises à jour de firmware individuelles et reçoit la liste des mises à jour en cours affectées au device.
            // Par conséquent, le service n'a pas en charge de requêter les mises à jour à mettre à jour les devices.
        }

        public async Task<CreateMultipleOperationResponseDTO?> CreateFirmwareUpdatesAPI(SharedFirmwareUpdateRequestDTO request)
        {
            var response = await _http.GetClientWithAuth().PostAsJsonAsync($"{GetApiUrl()}/Firmware", request);
            // Returns null on failure; on success the response lists the updates that were
            // created.
            return response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<CreateMultipleOperationResponseDTO>() : null;
        }
    }
}
