/*
 * Fetches license log entries on request by posting a filter as JSON to api/LicenseLog/Filtered
 * and returning the matching LicenseLogDTO array.
 */
using Allanor.WaveManager.Shared.DTO.Logging;
using Allanor.WaveManager.Shared.DTO.Records;
using Allanor.WaveManager.Shared.Extensions;
using System;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Client.Services.HttpServices.LoggingServices
{
    public class LicenseLogService : BaseOnDemandHttpService
    {
        public static string API_URL { get; } = $"api/LicenseLog";

        public LicenseLogService(IHttpClientFactory http, Microsoft.Extensions.Logging.ILogger<LicenseLogService> logger) : base(http, logger)
        {
        }
        public override string GetApiUrl()
        {
            return API_URL;
        }
        
        public async Task<LicenseLogDTO[]?> GetFilteredLogsAPI(FilteredLogRequestDTO dto)
        {
            // This method does not return null despite its nullable signature. A non-success
            // status and a JSON null body both yield an empty array, while exceptions from the
            // request are not caught.
            var response = await _http.GetClientWithAuth().PostAsJsonAsync(GetApiUrl() + "/Filtered", dto);
            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadFromJsonAsync<LicenseLogDTO[]>() ?? [];
            }

            return [];
        }
    }
}
