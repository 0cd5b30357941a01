/*
 * Lets the server ask a client's associated worker service to reset its databases over HTTP.
 * ResetDatabaseAsync posts the request as JSON to the worker endpoint joined with API_URL and
 * "/ResetDatabases" and returns the worker's reply. It returns an IsUpdated=false response instead
 * if the post gives null, a non-success status or a null body. The lifecycle methods only write
 * debug logs.
 */
using Allanor.WaveManager.Communication.Data.InterServiceRequests;
using Allanor.WaveManager.Communication.Data.InterServiceResponses;
using Allanor.WaveManager.Communication.Data.InterServiceSignals;
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Shared.Extensions;
using System.Text.Json;

namespace Allanor.WaveManager.Server.Services.OperationalServiceInterfaces.DatabaseServiceInterfaces
{
    public class DatabaseServiceInterface : IDatabaseServiceInterface
    {
        private readonly ILogger<DatabaseServiceInterface> _logger;
        private readonly HttpClient _httpClient;
        private readonly IInterServiceSignalClient _interServiceSignalClient;

        public int InitializationOrder => 9;

        public string Name => "DatabaseServiceInterface";

        /// <summary>
        /// Joined between the context's worker endpoint and "/ResetDatabases" to form the target
        /// route.
        /// </summary>
        public static string API_URL => "api/DatabaseService";

        #region Constructor

        public DatabaseServiceInterface(
            ILogger<DatabaseServiceInterface> logger,
            IHttpClientFactory httpClientFactory,
            IInterServiceSignalClient interServiceSignalClient)
        {
            _interServiceSignalClient = interServiceSignalClient;
            _logger = logger;
            _httpClient = httpClientFactory.CreateClient();
        }

        #endregion Constructor

        #region IOperationalServiceInterface

        public void Initialize()
        {
            _logger.LogDebug("Initialize DatabaseServiceInterface");

        }

        public void Start()
        {
            _logger.LogDebug("Initialize DatabaseServiceInterface");
        }

        public void Stop()
        {
            _logger.LogDebug("Initialize DatabaseServiceInterface");
        }

        #region IInterServiceHttpInterface

        public string GetApiUrl()
        {
            return API_URL;
        }

        /// <summary>
        /// Unlike the single-item collect methods, neither failure response sets ItemId, because a
        /// reset names no single item.
        /// </summary>
        public async Task<UpdateOperationInterServiceResponse> ResetDatabaseAsync(
            ApplicationContext applicationContext,
            ResetDatabaseInterServiceRequest request)
        {
            _logger.LogDebug("DatabaseServiceInterface : Reset Databases");

            // The worker must expose the action under exactly "ResetDatabases" (plural) beneath
            // API_URL; the endpoint string is concatenated without trimming.
            using var response = await _httpClient.PostAsJsonSafeAsync(applicationContext.AssociatedWorkerServiceEndpointUrl +"/"+ GetApiUrl() +"/ResetDatabases", request);
            if (response != null && response.IsSuccessStatusCode)
            {
                var responseData = await response.Content.ReadFromJsonAsync<UpdateOperationInterServiceResponse>();
                // A body that deserializes to null becomes IsUpdated=false with its own message,
                // so the caller gets a non-null result on both branches.
                if (responseData == null) {
                    responseData = new UpdateOperationInterServiceResponse();
                    responseData.IsUpdated= false;
                    responseData.ErrorMessage = "Invalid worker service response";
                }
            
                return responseData;
            }
            else
            {
                return new UpdateOperationInterServiceResponse
                {
                    IsUpdated = false,
                    ErrorMessage = "Failed to reach worker service"
                };
            }
        }

        #endregion IInterServiceHttpInterface

        #endregion IOperationalServiceInterface
    }
}
