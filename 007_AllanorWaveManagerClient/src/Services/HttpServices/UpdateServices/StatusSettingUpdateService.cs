using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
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
    /// Posts status setting update requests and does not reload on reconnection.
    /// </summary>
    public class StatusSettingUpdateService : UpdateService
    {        
        public StatusSettingUpdateService(IHttpClientFactory Http, SignalManager signalManager, ILogger<UpdateService> logger) : base(Http, signalManager, logger) { }
        /// <summary>
        /// Left empty so that reconnecting sends no request; the device page already gets the list
        /// of pending updates.
        /// </summary>
        public override async void OnHubConnectionUpdated(object? sender, EventArgs e)
        {
            // Lorsque sur le même appareil la page Device et la page Status Setting Update sont ouvertes (et donc les 2 services instanciés), 
            // Lorsque cette seconde page est rechargée, le client se reconnecte et ce service requête les mises à jour de paramètres individuelles et reçoit la liste des mises à jour en cours affectées au device.
            // Par conséquent, le service n'a pas en charge de requêter les mises à jour à mettre à jour les devices.
        }

        public async Task<CreateMultipleOperationResponseDTO?> CreateStatusSettingUpdatesAPI(SharedStatusSettingUpdateRequestDTO dto)
        {
            var response = await _http.GetClientWithAuth().PostAsJsonAsync($"{GetApiUrl()}/statussetting", dto);
            // The endpoint segment is lowercase here, unlike most siblings; returns null on
            // failure.
            return response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<CreateMultipleOperationResponseDTO>() : null;
        }
    }
}
