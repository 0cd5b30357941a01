/*
 * Retrieves wmlog entries from the server, either by filter through a JSON POST or from archives,
 * for one archive id or for several archives at once. Each call replaces a null result with an
 * empty array, so callers get an array back even though the signatures allow null. Exceptions from
 * the POST are not caught here.
 */
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Licenses;
using Allanor.WaveManager.Shared.DTO.Logging;
using Allanor.WaveManager.Shared.DTO.Multiple;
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
    public class WmlogService : BaseOnDemandHttpService
    {
        public static string API_URL { get; } = $"api/wmlog";

        public WmlogService(IHttpClientFactory http, Microsoft.Extensions.Logging.ILogger<WmlogService>? logger) : base(http, logger)
        {
        }
        public override string GetApiUrl()
        {
            return API_URL;
        }

        public async Task<WmlogDTO[]?> GetFilteredWmlogsAPI(FilteredLogRequestDTO dto)
        {
            var response = await _http.GetClientWithAuth().PostAsJsonAsync(GetApiUrl() + "/Filtered", dto);
            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadFromJsonAsync<WmlogDTO[]>() ?? [];
            }

            return [];
        }

        public async Task<WmlogDTO[]?> GetFilteredWmlogArchiveDataAPI(int archiveId)
        {
            // The archive id goes into the path, so archive 9 is read from
            // api/wmlog/archive/data/9.
            var dto = await _http.GetClientWithAuth().GetFromJsonSafeAsync<WmlogDTO[]>($"{GetApiUrl()}/archive/data/{archiveId}");
            return dto == null ? [] : dto;
        }

        public async Task<WmlogDTO[]?> GetMultipleWmlogArchiveDataAPI(MultipleItemRequestDTO multipleItemRequestDTO)
        {
            // The archive ids come from the caller's MultipleItemRequestDTO, whose RequestUrl is
            // appended as the query after archive/data/multiple, so the GET carries no body. A
            // null result again becomes an empty array.
            var dto = await _http.GetClientWithAuth().GetFromJsonSafeAsync<WmlogDTO[]>($"{GetApiUrl()}/archive/data/multiple?{multipleItemRequestDTO.RequestUrl}");
            return dto == null ? [] : dto;
        }
    }
}
