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
    /// Class which represents the service associated with the Telemetry Setting Update entity
    /// </summary>
    public class TelemetrySettingUpdateService : UpdateService
    {

        public TelemetrySettingUpdateService(IHttpClientFactory Http, SignalManager signalManager, ILogger<UpdateService> logger) : base(Http, signalManager, logger)
        {
        }


        /// <summary>
        /// Post API of Telemetry Setting Update entity
        /// </summary>
        /// <param name="dto">data transfer object</param>
        public async Task<CreateMultipleOperationResponseDTO?> CreateTelemetrySettingUpdatesAPI(UpdateTelemetrySettingRequestDTO dto)
        {
            // Posts the telemetry settings to the update API and relies on the base class for the
            // URL prefix.
            var result = await _http.GetClientWithAuth().PostAsJsonAsync(this.GetApiUrl() + $"/telemetrysetting", dto);
            // A failed status gives null rather than an error, so callers must check the result
            // before using it.
            if (result.IsSuccessStatusCode)
            {
                var response = (await result.Content.ReadFromJsonAsync<CreateMultipleOperationResponseDTO>());
                return response;
            }
            return null;
        }


    }
}
