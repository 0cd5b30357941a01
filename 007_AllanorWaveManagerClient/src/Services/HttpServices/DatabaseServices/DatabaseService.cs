/*
 * Client wrapper for the api/database endpoint that exposes only the reset operation.
 * ResetDatabaseAPI posts the request as JSON to the reset route and returns the deserialized
 * result on a success status, or null otherwise.
 */
using System.Net.Http.Json;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Database;
using Allanor.WaveManager.Shared.Extensions;
using Microsoft.Extensions.Logging;

namespace Allanor.WaveManager.Client.Services.HttpServices.DatabaseServices
{
    public class DatabaseService : BaseOnDemandHttpService
    {
        public static string API_URL { get { return $"api/database"; } }

        public DatabaseService(IHttpClientFactory http, ILogger<DatabaseService> logger) : base(http, logger)
        {
        }

        public override string GetApiUrl()
        {
            return API_URL;
        }

        public async Task<ResetOperationResponseDTO?> ResetDatabaseAPI(ResetDatabaseRequestDTO? request)
        {
            // A null request is still sent, serialized as a JSON null body.
            HttpResponseMessage resetDatabaseResponse = await _http.GetClientWithAuth().PostAsJsonAsync($"{GetApiUrl()}/reset", request);
            // Null comes back both for an error status and for a success whose body deserializes
            // to null, so callers cannot tell these cases apart from the return value.
            if (resetDatabaseResponse.IsSuccessStatusCode)
            {
                ResetOperationResponseDTO? operationResult = await resetDatabaseResponse.Content.ReadFromJsonAsync<ResetOperationResponseDTO>();
                return operationResult;
            }
            else
                return null;
        }
    }
}
