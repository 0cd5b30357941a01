/*
 * Wraps the server's reference-configuration endpoints for the client. Each method joins the route
 * from GetApiUrl with a sub-path and sends the request through the authorized client from the
 * injected factory. On a success status it reads the JSON body into the matching response DTO.
 * Import is the only method that sends multipart form data, pairing the serialized request with
 * the file stream. It is also the only one that catches exceptions and turns them into an error
 * response; the others let exceptions reach the caller.
 */
using Allanor.WaveManager.Client.Services.HttpServices;
using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Files;
using Allanor.WaveManager.Shared.DTO.ReferenceConfigurations;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.SignalR.ServerServiceToClientsSignals;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;
using System.Text.Json;

namespace Allanor.WaveManager.Client.Services.HttpServices.ReferenceConfigurationServices
{
    public class ReferenceConfigurationService : BaseCachedEnumerableHttpService<ReferenceConfigurationDTO, ReferenceConfigurationUpdatedServerSignal, ReferenceConfigurationUpdatedWebAssemblySignal>
    {
        /// <summary>
        /// Single route prefix, returned by GetApiUrl so the base class and every method here build
        /// URLs from the same value.
        /// </summary>
        public static string API_URL { get => "api/ReferenceConfiguration"; }

        public ReferenceConfigurationService(IHttpClientFactory http, SignalManager signalManager, ILogger<ReferenceConfigurationService> logger) : base(http, signalManager, logger)
        {

        }

        public override string GetApiUrl() => API_URL;

        public async Task<CreateOperationResponseDTO?> ImportReferenceConfigurationAPI(IBrowserFile file, ReferenceConfigurationImportRequestDTO request)
        {
            // Disposing the multipart content also disposes the string and stream parts added to
            // it, which releases the browser file stream.
            using var formContent = new MultipartFormDataContent();
            try
            {
                // The request DTO travels as a JSON string in a form field named "serializedData",
                // next to the file part.
                formContent.Add(content: new StringContent(JsonSerializer.Serialize(request)), name: "serializedData");
                // OpenReadStream throws if the file is larger than 512000 bytes; that exception
                // lands in the catch below, so an oversized file produces an error response and no
                // request is sent.
                formContent.Add(content: new StreamContent(file.OpenReadStream(512000)), name: "file", fileName: file.Name);

                var result = await _http.GetClientWithAuth().PostAsync(GetApiUrl() + "/import", formContent);
                if (result.IsSuccessStatusCode)
                {
                    return await result.Content.ReadFromJsonAsync<CreateOperationResponseDTO>();
                }

                // A non-success status returns null, while an exception returns an error DTO, so
                // callers have to handle both shapes of failure.
                return null;
            }
            catch (Exception e)
            {
                _logger.LogError(e.ToString());
                // The error response is built from the request's Name and the exception message,
                // so the caller can show which import failed.
                return CreateOperationResponseDTO.GetErrorResponse(request.Name, e.Message);
            }
        }
        public async Task<FileExportResponseDTO?> ExportReferenceConfigurationAPI(int id)
        {
            // The id goes straight into the path, for example id 7 gives
            // "api/ReferenceConfiguration/export/7".
            var result = await _http.GetClientWithAuth().GetAsync($"{GetApiUrl()}/export/{id}");
            if (result.IsSuccessStatusCode)
            {
                return await result.Content.ReadFromJsonAsync<FileExportResponseDTO>();
            }

            return null;
        }

        public async Task<UpdateOperationResponseDTO> UpdateReferenceConfigurationInfoAPI(ReferenceConfigurationInfoUpdateRequestDTO dto)
        {
            // Sends a PUT to the "/info" sub-route; the response body is read only when the status
            // is a success.
            var result = await _http.GetClientWithAuth().PutAsJsonAsync<ReferenceConfigurationInfoUpdateRequestDTO>(GetApiUrl() + "/info", dto);

            if (result.IsSuccessStatusCode)
            {
                return await result.Content.ReadFromJsonAsync<UpdateOperationResponseDTO>();
            }

            return null;
        }

        public async Task<UpdateOperationResponseDTO> UpdateReferenceConfigurationTemplateCustomizableDataAPI(ReferenceConfigurationTemplateCustomizableDataUpdateRequestDTO dto)
        {
            var result = await _http.GetClientWithAuth().PutAsJsonAsync<ReferenceConfigurationTemplateCustomizableDataUpdateRequestDTO>(GetApiUrl() + "/template/customizable-data", dto);

            if (result.IsSuccessStatusCode)
            {
                return await result.Content.ReadFromJsonAsync<UpdateOperationResponseDTO>();
            }

            return null;
        }

        public async Task<CreateOperationResponseDTO?> UploadProductReferenceConfigurationAPI(ProductReferenceConfigurationUploadRequestDTO request)
        {
            // The Safe POST extension's result is null-checked before its status is read, and both
            // a null response and a failure status give null.
            var result = await _http.GetClientWithAuth().PostAsJsonSafeAsync<ProductReferenceConfigurationUploadRequestDTO>(GetApiUrl() + "/from-product", request);

            if (result != null && result.IsSuccessStatusCode)
                return await result.Content.ReadFromJsonAsync<CreateOperationResponseDTO>();

            return null;
        }
        /// <summary>
        /// Fetches the template for rctId from "Template/{rctId}" through the Safe GET extension,
        /// with no status check of its own.
        /// </summary>
        public async Task<ReferenceConfigurationTemplateDTO?> GetReferenceConfigurationTemplateAPI(int rctId) => await _http.GetClientWithAuth().GetFromJsonSafeAsync<ReferenceConfigurationTemplateDTO>($"{GetApiUrl()}/Template/{rctId}");

    }
}
