/*
 * Wraps the firmware REST endpoints for the browser client: importing a firmware file together
 * with its metadata as a multipart upload, fetching an export of one firmware by id, and updating
 * firmware info. Every call builds its URL from GetApiUrl, so all routes follow API_URL, and sends
 * it through the authorized client taken from _http. The base class is given FirmwareDTO and the
 * two firmware-updated signal types, along with the signal manager and logger.
 */
using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.SignalR.ServerServiceToClientsSignals;
using Allanor.WaveManager.Shared.DTO.Firmwares;
using Allanor.WaveManager.Shared.DTO.Files;
using Allanor.WaveManager.Shared.DTO.Licenses;
using Allanor.WaveManager.Shared.DTO.Logging;
using Allanor.WaveManager.Shared.DTO.Tools;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.DTO.Records;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Logging;
using System;
using System.Net.Http.Json;
using System.Text.Json;


namespace Allanor.WaveManager.Client.Services.HttpServices.FirmwareServices
{
    public class FirmwareService : BaseCachedEnumerableHttpService<FirmwareDTO, FirmwareUpdatedServerSignal, FirmwareUpdatedWebAssemblySignal>
    {
        /// <summary>
        /// This is the relative route shared by every call. With it, an import posts to
        /// api/Firmware/import, and exporting id 5 requests api/Firmware/export/5.
        /// </summary>
        public static string API_URL => $"api/Firmware";

        public FirmwareService(IHttpClientFactory http, SignalManager signalManager, Microsoft.Extensions.Logging.ILogger<FirmwareService>? logger) : base(http, signalManager, logger)
        {
        }

        public override string GetApiUrl()
        {
            return API_URL;
        }

        /// <summary>
        /// Returns the server's response on success and null on a non-success status. If building
        /// the form or sending it throws, it returns an error response built from the exception
        /// message, so callers must handle both null and a failed DTO.
        /// </summary>
        public async Task<CreateOperationResponseDTO?> ImportFirmwareAPI(IBrowserFile file, FirmwareImportRequestDTO request)
        {
            // Disposing the multipart content when the method ends also disposes its parts,
            // including the stream opened from the browser file.
            using var formContent = new MultipartFormDataContent();
            try
            {

                // The request DTO travels as a JSON string in the form field serializedData, next
                // to the file part, so the server must read both parts from the same form.
                formContent.Add(new StringContent(JsonSerializer.Serialize(request)), "serializedData");
                // Passing file.Size as the allowed maximum lifts the default IBrowserFile read
                // limit, so the whole reported file is streamed. The browser's file name is kept
                // as the part's file name.
                formContent.Add(new StreamContent(file.OpenReadStream(file.Size)), "file", file.Name);

                var response = await _http.GetClientWithAuth().PostAsync(GetApiUrl() + "/import", formContent);
                if (response.IsSuccessStatusCode)
                {
                    return await response.Content.ReadFromJsonAsync<CreateOperationResponseDTO>();
                }

                return null;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.ToString());
                return CreateOperationResponseDTO.GetErrorResponse("Imported firmware file", ex.Message);
            }
        }

        public async Task<FileExportResponseDTO?> ExportFirmwareAPI(int id)
        {
            var response = await _http.GetClientWithAuth().GetAsync($"{GetApiUrl()}/export/{id}");
            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadFromJsonAsync<FileExportResponseDTO>();
            }

            return null;
        }

        /// <summary>
        /// Sends the DTO as JSON in a PUT to api/Firmware/info. Null means a non-success status or
        /// a JSON null body, and exceptions from the request are not caught here.
        /// </summary>
        public async Task<UpdateOperationResponseDTO?> UpdateFirmwareInfoAPI(FirmwareInfoUpdateRequestDTO dto)
        {
                var response = await _http.GetClientWithAuth().PutAsJsonAsync(GetApiUrl()+ "/info", dto);

                if (response.IsSuccessStatusCode)
                {
                    return await response.Content.ReadFromJsonAsync<UpdateOperationResponseDTO>();
                }

                return null;
        }
    }
}
