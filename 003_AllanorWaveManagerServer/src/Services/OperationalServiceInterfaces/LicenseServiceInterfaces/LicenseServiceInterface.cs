/*
 * Relays license work from the server to the worker service named in an application context:
 * single activation, batch activation, batch deactivation and reading the machine id. Each call
 * targets {worker endpoint}/api/LicenseService/{action} and turns the outcome into a response
 * object, with IsUpdated false and an ErrorMessage when it fails. Two error texts tell apart a
 * worker that answered successfully with an empty body ("Invalid worker service response") from a
 * null response or non-success status ("Failed to reach worker service"). Initialize, Start and
 * Stop only log.
 */
using Allanor.WaveManager.Communication.Data.InterServiceRequests;
using Allanor.WaveManager.Communication.Data.InterServiceResponses;
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Shared.Extensions;
using System.Net.Http.Json;

namespace Allanor.WaveManager.Server.Services.OperationalServiceInterfaces.LicenseServiceInterfaces
{
    public class LicenseServiceInterface : ILicenseServiceInterface
    {
        private readonly ILogger<LicenseServiceInterface> _logger;
        private readonly HttpClient _httpClient;
        private readonly IInterServiceSignalClient _interServiceSignalClient;

        public LicenseServiceInterface(ILogger<LicenseServiceInterface> logger, IHttpClientFactory httpClientFactory, IInterServiceSignalClient interServiceSignalClient)
        {
            _logger = logger;
            _httpClient = httpClientFactory.CreateClient();
            _interServiceSignalClient = interServiceSignalClient;
        }

        /// <summary>
        /// Lowest InitializationOrder of the interfaces in this document, which use 1, 2, 5, 7 and
        /// 8.
        /// </summary>
        public int InitializationOrder => 1;
        public string Name => nameof(LicenseServiceInterface);
        public static string API_URL => "api/LicenseService";

        public void Initialize()
        {
            _logger.LogDebug("Initialize LicenseServiceInterface");
        }

        public void Start()
        {
            _logger.LogDebug("Start LicenseServiceInterface");
        }

        public void Stop()
        {
            _logger.LogDebug("Stop LicenseServiceInterface");
        }

        public string GetApiUrl()
        {
            return LicenseServiceInterface.API_URL;
        }

        /// <summary>
        /// Posts the request as JSON to the ActivateLicense action and reads back an
        /// UpdateOperationInterServiceResponse.
        /// </summary>
        public async Task<UpdateOperationInterServiceResponse> ActivateLicenseAsync(ApplicationContext applicationContext, ActivateLicenseInterServiceRequest request)
        {
            _logger.LogDebug("LicenseServiceInterface : Activate license");
            var response = await _httpClient.PostAsJsonSafeAsync(
                applicationContext.AssociatedWorkerServiceEndpointUrl + "/" + GetApiUrl()+ "/ActivateLicense", request);

            // The pattern fails on a null response as well as on a non-success status, so both
            // reach the failure result at the end.
            if (response is { IsSuccessStatusCode: true })
            {
                var interResponse = await response.Content.ReadFromJsonAsync<UpdateOperationInterServiceResponse>();
                // A success status with a JSON null body still yields a failed result, with its
                // own message so it can be told apart from a transport failure.
                return interResponse ?? new UpdateOperationInterServiceResponse()
                {
                    IsUpdated = false,
                    ErrorMessage = "Invalid worker service response"
                };
            }

            return new UpdateOperationInterServiceResponse()
            {
                IsUpdated = false,
                ErrorMessage = "Failed to reach worker service"
            };
        }

        /// <summary>
        /// Batch activation; failures are reported per product, using the ProductId of each entry
        /// in request.Requests, so the error response covers every requested product.
        /// </summary>
        public async Task<MultipleUpdateOperationInterServiceResponse>
            ActivateMultipleProductLicenses(
                ApplicationContext applicationContext, 
                ActivateMultipleProductLicensesInterServiceRequest request)
        {
            _logger.LogDebug("LicenseServiceInterface : Activate multiple product licenses");
            var response = 
                await _httpClient.PostAsJsonSafeAsync(
                    applicationContext.AssociatedWorkerServiceEndpointUrl + "/" +
                    GetApiUrl() + "/ActivateMultipleProductLicenses",
                request);

            if (response is { IsSuccessStatusCode: true })
            {
                var interResponse = await response.Content.ReadFromJsonAsync<MultipleUpdateOperationInterServiceResponse>();
                // Select is lazy, so the ProductIds are read from request.Requests only when
                // GetErrorResponse enumerates them.
                return interResponse ?? MultipleUpdateOperationInterServiceResponse.GetErrorResponse(
                    request.Requests.Select(r => r.ProductId), "Invalid worker service response");
            }

            return MultipleUpdateOperationInterServiceResponse.GetErrorResponse(
                   request.Requests.Select(r => r.ProductId), "Failed to reach worker service");
        }

        /// <summary>
        /// Batch deactivation takes a different request type, and its failures are keyed by
        /// request.ItemIds instead of product ids.
        /// </summary>
        public async Task<MultipleUpdateOperationInterServiceResponse>
            DeactivateMultipleProductLicenses(ApplicationContext applicationContext, MultipleUpdateOperationInterServiceRequest request)
        {
            _logger.LogDebug("LicenseServiceInterface : Deativate multiple product licenses");
            var response =
                await _httpClient.PostAsJsonSafeAsync(
                    applicationContext.AssociatedWorkerServiceEndpointUrl + "/" +
                    GetApiUrl() + "/DeactivateMultipleProductLicenses",
                request);

            if (response is { IsSuccessStatusCode: true })
            {
                var interResponse = await response.Content.ReadFromJsonAsync<MultipleUpdateOperationInterServiceResponse>();
                return interResponse ??
                       MultipleUpdateOperationInterServiceResponse.GetErrorResponse(
                           request.ItemIds, "Invalid worker service response");
            }

            return MultipleUpdateOperationInterServiceResponse.GetErrorResponse(
                request.ItemIds, "Failed to reach worker service");
        }

        /// <summary>
        /// Uses a plain GET and reads the body as raw text, not JSON; Trim drops surrounding
        /// whitespace, so a body of " ABC123\n" gives MachineId "ABC123".
        /// </summary>
        public async Task<UniqueMachineIdInterServiceResponse> GetUniqueMachineIdAsync(ApplicationContext applicationContext)
        {
            _logger.LogDebug("LicenseServiceInterface : GetUniqueMachineId");
            var response = await _httpClient.GetAsync(
                applicationContext.AssociatedWorkerServiceEndpointUrl + "/" + GetApiUrl() + "/GetUniqueMachineId");


            if (response is { IsSuccessStatusCode: true })
            {
                var interResponse = await response.Content.ReadAsStringAsync();
                return new UniqueMachineIdInterServiceResponse()
                {
                    MachineId = interResponse.Trim(),
                    IsUpdated = true,
                    ErrorMessage = string.Empty
                };
            }

            // MachineId is left unset on failure, so callers need to check IsUpdated before using
            // it.
            return new UniqueMachineIdInterServiceResponse()
            {
                IsUpdated = false,
                ErrorMessage = "Failed to reach worker service"
            };
        }
    }
}
