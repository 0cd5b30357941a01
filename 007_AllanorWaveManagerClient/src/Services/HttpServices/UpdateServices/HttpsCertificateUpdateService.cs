/*
 * Uploads a certificate file together with its request data as one multipart form to the "/https/"
 * route under the inherited API root. A file part and a JSON part are both added to the form
 * before posting. Any exception while reading, sending or deserializing is logged and turned into
 * a null result, as is a failing status.
 */
using Allanor.WaveManager.Client.Extensions;
using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Updates;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Logging;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Client.Services.HttpServices.UpdateServices
{
    public class HttpsCertificateUpdateService : UpdateService
    {

        /// <summary>
        /// Passes the client factory, signal manager and base-typed logger through to
        /// UpdateService.
        /// </summary>
        public HttpsCertificateUpdateService(IHttpClientFactory Http, SignalManager signalManager, ILogger<UpdateService> logger)
                : base(Http, signalManager, logger)
        {
        }

        /// <summary>
        /// Post API of HttpsCertificate Update entity
        /// </summary>
        /// <param name="file">certificate file (pfx format)</param>
        /// <param name="dto">data transfer object</param>
        public async Task<CreateMultipleOperationResponseDTO?> CreateHttpsCertificateUpdatesAPI(IBrowserFile file, UpdateHttpsCertificateRequestDTO dto)
        {
            // Disposing the form at method end also disposes the parts added to it, including the
            // file stream.
            using var formContent = new MultipartFormDataContent();
            try
            {
                formContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data");
                // Reading is capped at 512000 bytes; a larger file makes the read fail with an
                // exception, which the catch below logs.
                formContent.Add(new StreamContent(file.OpenReadStream(maxAllowedSize: 512000)), "file", file.Name);

                var dtoJson = JsonContent.Create(dto);
                // The JSON part is labeled explicitly as application/json in UTF-8 so the server
                // can bind it by the part name given below.
                dtoJson.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                dtoJson.Headers.ContentType.CharSet = Encoding.UTF8.WebName;
                formContent.Add(dtoJson, "UpdateHttpsCertificateRequestDTO");

                var httpClient = _http.GetClientWithAuth();
                // The file stream is read while this call sends the form, so a size error surfaces
                // here.
                var result = await httpClient.PostAsync(this.GetApiUrl() + $"/https/", formContent);
                if (result.IsSuccessStatusCode)
                {
                    var response = (await result.Content.ReadFromJsonAsync<CreateMultipleOperationResponseDTO>());
                    return response;
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, not the stack trace.
                _logger.LogError(ex.Message);
            }

            return null;
        }

    }
}
