/*
 * HTTP client for big-data archives: it queries archives by filter, exports one or many archive
 * files, and deletes one or many. The multi-item calls turn the integer ids into strings inside a
 * MultipleItemRequestDTO and append its RequestUrl as the query string, so the ids travel on a GET
 * or DELETE without a body. On a non-success status, the filter query and the multiple export fall
 * back to an empty array, while the single export and both deletes return null.
 */
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Files;
using Allanor.WaveManager.Shared.DTO.Indexed;
using Allanor.WaveManager.Shared.DTO.Licenses;
using Allanor.WaveManager.Shared.DTO.Logging;
using Allanor.WaveManager.Shared.DTO.Multiple;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.DTO.Records;
using Allanor.WaveManager.Shared.DTO.BigDataArchives;
using Allanor.WaveManager.Shared.DTO.Tools;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.SignalR.ServerServiceToClientsSignals;
using System;
using System.Linq;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Client.Services.HttpServices.LoggingServices
{
    public class BigDataArchiveService : BaseOnDemandHttpService
    {
        public static string API_URL { get; } =  $"api/BigDataArchive";

        public BigDataArchiveService(IHttpClientFactory http, Microsoft.Extensions.Logging.ILogger<BigDataArchiveService> logger) : base(http, logger)
        {
        }
        public override string GetApiUrl()
        {
            return API_URL;
        }

        public async Task<BigDataArchiveDTO[]?> GetFilteredBigDataArchivesAPI(FilteredBigDataArchiveRequestDTO dto)
        {
            // The filter is sent as a JSON POST body to api/BigDataArchive/filtered. A null body
            // and an error status both end as an empty array, so callers see the same empty result
            // for either case.
            var response = await _http.GetClientWithAuth().PostAsJsonAsync(GetApiUrl() + "/filtered", dto);

            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadFromJsonAsync<BigDataArchiveDTO[]>() ?? [];
            }

            return [];
        }

        public async Task<FileExportResponseDTO?> ExportBigDataArchiveFileAPI(int id)
        {
            var response = await _http.GetClientWithAuth().GetAsync($"{GetApiUrl()}/export/{id}");
            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadFromJsonAsync<FileExportResponseDTO>();
            }

            return null;
        }

        public async Task<FileExportResponseDTO[]?> ExportMultipleBigDataArchivesAPI(int[] ids)
        {
            // The ids [3, 7] become ItemIds ["3", "7"], and the query text appended below is
            // whatever the DTO's RequestUrl produces from them.
            var request  = new  MultipleItemRequestDTO
            {
                ItemIds = [.. ids.Select(id => id.ToString())]
            };

            var response = await _http.GetClientWithAuth().GetAsync(GetApiUrl() + "/export/multiple?" + request.RequestUrl);
            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadFromJsonAsync<FileExportResponseDTO[]>();
            }

            // A non-success status gives an empty array rather than null. A JSON null body on a
            // successful response can still make the read above return null.
            return [];
        }

        public async Task<DeleteOperationResponseDTO?> DeleteBigDataArchiveAPI(int id)
        {
            // Deletes one archive with DELETE api/BigDataArchive/{id}, for example
            // api/BigDataArchive/12 for id 12.
            var response = await _http.GetClientWithAuth().DeleteAsync($"{GetApiUrl()}/{id}");
            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadFromJsonAsync<DeleteOperationResponseDTO>();
            }

            return null;
        }

        public async Task<DeleteMultipleOperationResponseDTO?> DeleteMultipleBigDataArchivesAPI(int[] ids)
        {
            var request  = new MultipleItemRequestDTO
            {
                ItemIds = [.. ids.Select(id => id.ToString())]
            };

            // Uses the same id-to-query conversion as the multiple export, but sends a DELETE to
            // the /multiple route. It returns null on a non-success status.
            var response = await _http.GetClientWithAuth().DeleteAsync(GetApiUrl() + "/multiple?" + request.RequestUrl);
            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadFromJsonAsync<DeleteMultipleOperationResponseDTO>();
            }

            return null;
        }
    }
}
