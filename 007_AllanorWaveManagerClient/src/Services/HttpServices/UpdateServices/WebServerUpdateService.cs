/*
 * Creates web server updates by posting a multipart form that carries the request as JSON together
 * with a PEM certificate file. It shares the update cache and route of UpdateService but does
 * nothing on hub connection changes. Every failure, whether thrown or a non-success status, comes
 * back as null, and thrown errors are logged.
 */
using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Updates;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.SignalR.ServerServiceToClientsSignals;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;
using System.Text.Json;

namespace Allanor.WaveManager.Client.Services.HttpServices.UpdateServices
{
    public class WebServerUpdateService : UpdateService
    {
        public WebServerUpdateService(IHttpClientFactory Http, SignalManager signalManager, ILogger<UpdateService> logger) : base(Http, signalManager, logger)
        {
        }

        /// <summary>
        /// Empty override: for this service, hub connection changes do not run the base handling.
        /// </summary>
        public override async void OnHubConnectionUpdated(object? sender, EventArgs e)
        {
            return;
        }

        public async Task<CreateMultipleOperationResponseDTO?> CreateWebServerUpdatesAPI(SharedWebServerUpdateRequestDTO sharedWebServerUpdateRequestDTO, IBrowserFile pemCertificationFile)
        {
            try
            {
                using (MultipartFormDataContent content = new MultipartFormDataContent())
                {
                    // The request DTO goes as a JSON string in a form field named serializedData,
                    // next to the file part.
                    content.Add(new StringContent(JsonSerializer.Serialize(sharedWebServerUpdateRequestDTO)), "serializedData");
                    // A file part is always added: when no file is given, an empty stream named
                    // NoFileName is sent under the same field name.
                    if (pemCertificationFile != null)
                    {
                        // Reading is capped at 512000 bytes; a larger file makes the browser file
                        // stream throw, and the catch turns that into a logged null.
                        content.Add(new StreamContent(pemCertificationFile.OpenReadStream(maxAllowedSize: 512000)), name: "file", pemCertificationFile.Name);
                    }
                    else
                    {
                        content.Add(new StreamContent(Stream.Null), name: "file", "NoFileName");
                    }
                    var response = await _http.GetClientWithAuth().PostAsync(GetApiUrl() + "/WebServer", content);
                    if (response.IsSuccessStatusCode)
                    {
                        return await response.Content.ReadFromJsonAsync<CreateMultipleOperationResponseDTO>();
                    }
                    return null;
                }
                
            }
            catch (Exception e)
            {
                // Only the exception message is logged, not the stack trace.
                _logger.LogError(e.Message);
                return null;
            }
        }
    }


}
