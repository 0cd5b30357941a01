using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.DTO.Updates;
using Blazored.LocalStorage;
using Microsoft.Extensions.Logging;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Client.Services.HttpServices.UpdateServices
{
    /// <summary>
    /// Posts reference configuration updates from either a file or a template; it does not reload
    /// on reconnection.
    /// </summary>
    public class ReferenceConfigurationUpdateService : UpdateService
    {        
        public ReferenceConfigurationUpdateService(IHttpClientFactory Http, SignalManager signalManager, ILogger<UpdateService> logger) : base(Http, signalManager, logger) { }
        /// <summary>
        /// Left empty: the list of in-progress updates arrives through another service after
        /// reconnection, so nothing is reloaded here.
        /// </summary>
        public override async void OnHubConnectionUpdated(object? sender, EventArgs e)
        {
            // Lorsque sur le même appareil la page Device et la page Configuration Update sont ouvertes (et donc les 2 services instanciés), 
            // Lorsque cette seconde page est rechargée, le client se reconnecte et ce service requête les mises à jour de motifs de configuration individuelles et reçoit la liste des mises à jour en cours affectées au device.
            // Par conséquent, le service n'a pas en charge de requêter les mises à jour à mettre à jour les devices.
        }
        public async Task<CreateMultipleOperationResponseDTO?> CreateReferenceConfigurationFileUpdatesAPI(SharedConfigurationFileUpdateRequestDTO dto)
        {
            // File-based and template-based requests go to separate endpoints under the same base
            // URL.
            var response = await _http.GetClientWithAuth().PostAsJsonAsync($"{GetApiUrl()}/ReferenceConfigurationFile", dto);
            return response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<CreateMultipleOperationResponseDTO>() : null;
        }

        public async Task<CreateMultipleOperationResponseDTO?> CreateReferenceConfigurationTemplateUpdatesAPI(MultipleConfigurationTemplateUpdateRequestDTO dto)
        {
            var response = await _http.GetClientWithAuth().PostAsJsonAsync($"{GetApiUrl()}/ReferenceConfigurationTemplate", dto);
            // Returns null on a non-success status.
            return response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<CreateMultipleOperationResponseDTO>() : null;
        }
    }
}
