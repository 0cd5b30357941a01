/*
 * Client wrapper for the license API: reading the current license status, activating or updating a
 * license from raw license text, and fetching a machine identifier. Besides what its base class
 * provides for ActivatedLicenseDTO, it handles the server's license-status signal and republishes
 * it as a WebAssembly signal through the base's signal manager. Only GetUniqueMachineIdAPI turns
 * failures into a DTO. The other requests return null on a non-success status and let exceptions
 * reach the caller.
 */
using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.SignalR.ServerServiceToClientsSignals;
using Allanor.WaveManager.Shared.DTO.Firmwares;
using Allanor.WaveManager.Shared.DTO.Licenses;
using Allanor.WaveManager.Shared.DTO.Logging;
using Allanor.WaveManager.Shared.DTO.Tools;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.DTO.Records;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Microsoft.AspNetCore.Components.Forms;
using System;
using System.Text.Json;
using System.Net.Http.Json;
using Allanor.WaveManager.Shared.DTO.Users;
using Allanor.WaveManager.Shared.SignalR;

namespace Allanor.WaveManager.Client.Services.HttpServices.LicenseServices
{
    public class LicenseService : BaseCachedEnumerableHttpService<ActivatedLicenseDTO, ActivatedLicenseUpdatedServerSignal, ActivatedLicenseUpdatedWebAssemblySignal>,
         IListener<LicenseStatusUpdatedServerSignal>
    {
        public static string API_URL { get; } = $"api/license";
        public LicenseService(IHttpClientFactory http, SignalManager signalManager, Microsoft.Extensions.Logging.ILogger<LicenseService> logger) : base(http, signalManager, logger)
        {
        }

        public override string GetApiUrl()
        {
            return API_URL;
        }

        public async Task<LicenseStatusDTO?> GetCurrentLicenseStatusAPI()
        {
            // Whatever GetFromJsonSafeAsync yields, including null, is returned unchanged to the
            // caller.
            var dto = await _http.GetClientWithAuth().GetFromJsonSafeAsync<LicenseStatusDTO?>(GetApiUrl() + "/CurrentStatus");
            return dto is null ? null : dto;
        }

        public async Task<CreateOperationResponseDTO?> ActivateLicenseAPI(string licenseData)
        {
            // The license text is serialized as a JSON string body, so it arrives quoted and
            // escaped rather than as raw text. A non-success status returns null.
            var response = await _http.GetClientWithAuth().PostAsJsonAsync(GetApiUrl() + "/Activate"  ,  licenseData);
            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadFromJsonAsync<CreateOperationResponseDTO>();
            }

            return null;

        }
        /// <summary>
        /// Never returns null in this code. A successful body is returned as is, and a null body
        /// becomes IsCreated false with Empty answer. A failing status becomes an error such as
        /// "Erreur HTTP : NotFound" for a 404, and any exception becomes "Exception : " followed by
        /// its message.
        /// </summary>
        public async Task<CreateOperationResponseDTO?> GetUniqueMachineIdAPI()
        { 
            try
            {
                var response = await _http.GetClientWithAuth().GetAsync(GetApiUrl() + "/UniqueMachineId");
                if (response.IsSuccessStatusCode)
                {
                    return  await response.Content.ReadFromJsonAsync<CreateOperationResponseDTO?>() ?? new()
                    {
                        IsCreated = false,
                        ErrorMessage = "Empty answer"
                    };
                }

                return new()
                {
                    IsCreated = false,
                    ErrorMessage = $"Erreur HTTP : {response.StatusCode}"
                };
            }
            catch (Exception ex)
            {
                return new()
                {
                    IsCreated = false,
                    ErrorMessage = "Exception : " + ex.Message
                };
            }
        }

        public async Task<UpdateOperationResponseDTO?> UpdateLicenseAPI(string licenseData)
        {
            // Updates by a PUT to the bare route api/license with the license text as a JSON
            // string body, whereas activation posts to /Activate.
            var response = await _http.GetClientWithAuth().PutAsJsonAsync(GetApiUrl() ?? "", licenseData);


            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadFromJsonAsync<UpdateOperationResponseDTO>();
            }

            return null;
        }

        /// <summary>
        /// Forwards the server's license-status signal to in-browser listeners as a new WebAssembly
        /// signal. Nothing from the incoming signal is copied into it, only the fact that it
        /// arrived.
        /// </summary>
        public void Handle(LicenseStatusUpdatedServerSignal obj)
        {
            _signalManager.PublishWebAssemblySignal(new LicenseStatusUpdatedWebAssemblySignal());

        }
    }
}
