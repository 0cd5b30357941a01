/*
 * Queries syslog entries in four ways: a filtered list, a filtered indexed result, the raw data of
 * one archive, and an indexed result over archived data. The two indexed calls return
 * IndexedContentResponseDTO and fall back to its GetDefaultValue on a null body or non-success
 * status. The array calls fall back to an empty array, so none of the four hands null to the
 * caller.
 */
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Files;
using Allanor.WaveManager.Shared.DTO.Indexed;
using Allanor.WaveManager.Shared.DTO.Licenses;
using Allanor.WaveManager.Shared.DTO.Logging;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.DTO.Records;
using Allanor.WaveManager.Shared.DTO.Tools;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.SignalR.ServerServiceToClientsSignals;
using System;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Client.Services.HttpServices.LoggingServices
{
    public class SyslogService : BaseOnDemandHttpService
    {
        public static string API_URL { get; } = $"api/syslog";

        public SyslogService(IHttpClientFactory http, Microsoft.Extensions.Logging.ILogger<SyslogService>? logger) : base(http,logger)
        {
        }
        public override string GetApiUrl()
        {
            return API_URL;
        }

        public async Task<SyslogDTO[]?> GetFilteredSyslogsAPI(FilteredLogRequestDTO request)
        {
            var response = await _http.GetClientWithAuth().PostAsJsonAsync(GetApiUrl() + "/Filtered", request);
            if (response.IsSuccessStatusCode)
            {
                return  await response.Content.ReadFromJsonAsync<SyslogDTO[]>() ?? [];
            }

            return [];
        }

        /// <summary>
        /// Posts the indexed filter as JSON to api/syslog/Filtered/indexed and reads the wrapped
        /// result instead of a bare array.
        /// </summary>
        public async Task<IndexedContentResponseDTO<SyslogDTO>?> GetFilteredIndexedSyslogsAPI(FilteredIndexedLogRequestDTO request)
        {
            var response = await _http.GetClientWithAuth().PostAsJsonAsync(GetApiUrl() + "/Filtered/indexed", request);
            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadFromJsonAsync<IndexedContentResponseDTO<SyslogDTO>>() ?? IndexedContentResponseDTO<SyslogDTO>.GetDefaultValue();
            }

            return IndexedContentResponseDTO<SyslogDTO>.GetDefaultValue();
        }

        public async Task<SyslogDTO[]?> GetFilteredSyslogArchiveDataAPI(int archiveId)
        {
            // Uses GetFromJsonSafeAsync rather than a manual status check, and a null result from
            // it becomes an empty array. For archive 4 the path is api/syslog/archive/data/4.
            var dto = await _http.GetClientWithAuth().GetFromJsonSafeAsync<SyslogDTO[]>($"{GetApiUrl()}/archive/data/{archiveId}");
            if (dto == null)
                dto = [];
            return dto;
        }

        public async Task<IndexedContentResponseDTO<SyslogDTO>?> GetArchivedIndexedSyslogsAPI(BigDataArchiveIndexedContentRequestDTO request)
        {
            // Here the archive selection travels in the POST body to
            // api/syslog/archive/data/indexed, unlike the single-archive GET above, which puts the
            // id in the path.
            var response = await _http.GetClientWithAuth().PostAsJsonAsync(GetApiUrl() + "/archive/data/indexed", request);
            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadFromJsonAsync<IndexedContentResponseDTO<SyslogDTO>>() ?? IndexedContentResponseDTO<SyslogDTO>.GetDefaultValue();
            }

            return IndexedContentResponseDTO<SyslogDTO>.GetDefaultValue();
        }
    }
}
