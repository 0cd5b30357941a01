/*
 * Forwards collect operations from the server to a client's associated worker service over HTTP,
 * and broadcasts collect-related change signals through the inter-service signal client. Each
 * async method builds its URL from the application context's worker endpoint, the fixed API_URL
 * and an action name. It posts the request as JSON and maps the reply to a typed response. If the
 * post yields null, the status is not a success, or the body deserializes to null, the method
 * returns a failure response built from the request's identifiers. The two Handle methods make no
 * HTTP call; they serialize a default signal and send it for the context's client id. Initialize,
 * Start and Stop only log, so nothing has to be called before the other methods.
 */
using Allanor.WaveManager.Communication.Data.InterServiceRequests;
using Allanor.WaveManager.Communication.Data.InterServiceResponses;
using Allanor.WaveManager.Communication.Data.InterServiceSignals;
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Shared.Extensions;
using System.Text.Json;

namespace Allanor.WaveManager.Server.Services.OperationalServiceInterfaces.CollectServiceInterfaces
{
    public class CollectServiceInterface : ICollectServiceInterface
    {
        private readonly ILogger<CollectServiceInterface> _logger;
        /// <summary>
        /// One client is taken from the factory at construction and shared by every posting method
        /// below, so all worker calls in an instance go through it.
        /// </summary>
        private readonly HttpClient _httpClient;
        /// <summary>
        /// Only the Handle methods use this, to push change signals; the HTTP methods work solely
        /// through _httpClient.
        /// </summary>
        private readonly IInterServiceSignalClient _interServiceSignalClient;

        #region Constructor

        public CollectServiceInterface(
            ILogger<CollectServiceInterface> logger,
            IHttpClientFactory httpClientFactory,
            IInterServiceSignalClient interServiceSignalClient)
        {
            _logger = logger;
            _httpClient = httpClientFactory.CreateClient();
            _interServiceSignalClient = interServiceSignalClient;
        }

        #endregion Constructor

        public int InitializationOrder => 3;
        public string Name => "CollectServiceInterface";

        /// <summary>
        /// Path segment placed between the worker endpoint and the action name, so an endpoint E
        /// gives E + "/api/CollectService/AssociateMultipleProducts" for the first method below.
        /// </summary>
        public static string API_URL => "api/CollectService";

        #region IOperationalServiceInterface

        /// <summary>
        /// The lifecycle hooks only write debug logs and change no state, so the HTTP and signal
        /// methods work whether or not they have been called.
        /// </summary>
        public void Initialize()
        {
            _logger.LogDebug("Initialize CollectServiceInterface");
        }

        public void Start()
        {
            _logger.LogDebug("Start CollectServiceInterface");
        }

        public void Stop()
        {
            _logger.LogDebug("Stop CollectServiceInterface");
        }

        #region IInterServiceHttpInterface

        /// <summary>
        /// Returns the static API_URL, so the URL-building lines below and any callers use the same
        /// value.
        /// </summary>
        public string GetApiUrl()
        {
            return API_URL;
        }

        /// <summary>
        /// Posts a batch of product associations; on success the worker's deserialized response is
        /// returned as is.
        /// </summary>
        public async Task<AssociateMultipleProductsInterServiceResponse> AssociateMultipleProductsAsync(ApplicationContext applicationContext, AssociateMultipleProductsInterServiceRequest request)
        {
            _logger.LogDebug("CollectServiceInterface : Associate Multiple Products.");

            // The endpoint is concatenated as-is, so a trailing slash on it gives a doubled slash
            // in the path; the null check below covers the case where the post helper returns no
            // response.
            using var response = await _httpClient.PostAsJsonSafeAsync(applicationContext.AssociatedWorkerServiceEndpointUrl + "/" + GetApiUrl() + "/AssociateMultipleProducts", request);
            // A null response and any non-2xx status both lead to the "Cannot reach worker
            // service" result, so an error status from a running worker is reported the same way
            // as no answer.
            if (response != null && response.IsSuccessStatusCode)
            {
                var responseData = await response.Content.ReadFromJsonAsync<AssociateMultipleProductsInterServiceResponse>();
                // Only a body that deserializes to null reaches this fallback, and the error is
                // built from the serial number of every entry in request.Requests; a body that is
                // not valid JSON makes ReadFromJsonAsync throw instead.
                return responseData ?? AssociateMultipleProductsInterServiceResponse.GetErrorResponse(request.Requests.Select(r => r.SerialNumber), "Invalid worker service response");
            }
            return AssociateMultipleProductsInterServiceResponse.GetErrorResponse(request.Requests.Select(r => r.SerialNumber), "Cannot reach worker service");
        }

        /// <summary>
        /// Same flow as AssociateMultipleProductsAsync, but for discovered products; it returns the
        /// same response type, so callers can handle both replies the same way.
        /// </summary>
        public async Task<AssociateMultipleProductsInterServiceResponse> AssociateDiscoveredProductsAsync(ApplicationContext applicationContext, AssociateDiscoveredProductsInterServiceRequest request)
        {
            _logger.LogDebug("CollectServiceInterface : Associate Discovered Products.");

            using var response = await _httpClient.PostAsJsonSafeAsync(applicationContext.AssociatedWorkerServiceEndpointUrl + "/" + GetApiUrl() + "/AssociateDiscoveredProducts", request);
            if (response != null && response.IsSuccessStatusCode)
            {
                var responseData = await response.Content.ReadFromJsonAsync<AssociateMultipleProductsInterServiceResponse>();
                // Here the failure is keyed by the serial numbers of request.DiscoveredProducts
                // rather than request.Requests.
                return responseData ?? AssociateMultipleProductsInterServiceResponse.GetErrorResponse(request.DiscoveredProducts.Select(dp => dp.SerialNumber), "Invalid worker service response");
            }
            return AssociateMultipleProductsInterServiceResponse.GetErrorResponse(request.DiscoveredProducts.Select(dp => dp.SerialNumber), "Cannot reach worker service");
        }

        /// <summary>
        /// Posts a list of item ids for cache validation; RemoveMultipleCacheProductsAsync uses the
        /// same request and response types and differs only in its action name.
        /// </summary>
        public async Task<MultipleUpdateOperationInterServiceResponse> ValidateMultipleCacheProductsAsync(ApplicationContext applicationContext, MultipleUpdateOperationInterServiceRequest request)
        {
            _logger.LogDebug("CollectServiceInterface : Validate Cache Products");

            using var response = await _httpClient.PostAsJsonSafeAsync(applicationContext.AssociatedWorkerServiceEndpointUrl + "/" + GetApiUrl() + "/ValidateMultipleCacheProducts", request);
            if (response != null && response.IsSuccessStatusCode)
            {
                var responseData = await response.Content.ReadFromJsonAsync<MultipleUpdateOperationInterServiceResponse>();
                // request.ItemIds is passed straight to the error builder, so the failure covers
                // exactly the ids that were sent.
                return responseData ?? MultipleUpdateOperationInterServiceResponse.GetErrorResponse(request.ItemIds, "Invalid worker service response");
            }
            return MultipleUpdateOperationInterServiceResponse.GetErrorResponse(request.ItemIds, "Cannot reach worker service");
        }

        /// <summary>
        /// Same pattern as ValidateMultipleCacheProductsAsync, aimed at the
        /// RemoveMultipleCacheProducts action.
        /// </summary>
        public async Task<MultipleUpdateOperationInterServiceResponse> RemoveMultipleCacheProductsAsync(ApplicationContext applicationContext, MultipleUpdateOperationInterServiceRequest request)
        {
            _logger.LogDebug("CollectServiceInterface : Remove Cache Products ");

            using var response = await _httpClient.PostAsJsonSafeAsync(applicationContext.AssociatedWorkerServiceEndpointUrl + "/" + GetApiUrl() + "/RemoveMultipleCacheProducts", request);
            if (response != null && response.IsSuccessStatusCode)
            {
                var responseData = await response.Content.ReadFromJsonAsync<MultipleUpdateOperationInterServiceResponse>();
                return responseData ?? MultipleUpdateOperationInterServiceResponse.GetErrorResponse(request.ItemIds, "Invalid worker service response");
            }
            return MultipleUpdateOperationInterServiceResponse.GetErrorResponse(request.ItemIds, "Cannot reach worker service");
        }


        /// <summary>
        /// Single-item update. Unlike the batch methods, it builds the failure response inline and
        /// sets ItemId to ProductId, so the caller can match the result to the product.
        /// </summary>
        public async Task<UpdateOperationInterServiceResponse> UpdateCacheProductGnssStatusAsync(ApplicationContext applicationContext, UpdateProductGnssStatusInterServiceRequest request)
        {
            _logger.LogDebug("CollectServiceInterface : Update Cache Product Gnss Status " + request.ProductId);

            using var response = await _httpClient.PostAsJsonSafeAsync(applicationContext.AssociatedWorkerServiceEndpointUrl + "/" + GetApiUrl() + "/UpdateCacheProductGnssStatus", request);
            if (response != null && response.IsSuccessStatusCode)
            {
                var responseData = await response.Content.ReadFromJsonAsync<UpdateOperationInterServiceResponse>();
                // A null body is replaced by an IsUpdated=false response rather than returned, so
                // this method does not hand back null on either branch.
                if (responseData == null)
                {
                    responseData = new UpdateOperationInterServiceResponse();
                    responseData.ItemId = request.ProductId;
                    responseData.IsUpdated = false;
                    responseData.ErrorMessage = "Invalid worker service response";
                }
                return responseData;
            }
            else
            {
                // The failure text here is "Failed to reach worker service", while the batch
                // methods use "Cannot reach worker service"; callers that match on the message
                // must account for both.
                return new UpdateOperationInterServiceResponse { ItemId = request.ProductId, IsUpdated = false, ErrorMessage = "Failed to reach worker service" };
            }
        }

        /// <summary>
        /// Same single-item pattern, with the result keyed by FormattedId; the three chart-color
        /// methods share request and response types and differ only in action name and log text.
        /// </summary>
        public async Task<UpdateOperationInterServiceResponse> UpdateElementChartColorAsync(ApplicationContext applicationContext, UpdateProductItemChartColorInterServiceRequest request)
        {
            _logger.LogDebug("CollectServiceInterface : Update Element Chart Color " + request.FormattedId);

            using var response = await _httpClient.PostAsJsonSafeAsync(applicationContext.AssociatedWorkerServiceEndpointUrl + "/" + GetApiUrl() + "/UpdateElementChartColor", request);
            if (response != null && response.IsSuccessStatusCode)
            {
                var responseData = await response.Content.ReadFromJsonAsync<UpdateOperationInterServiceResponse>();
                if (responseData == null)
                {
                    responseData = new UpdateOperationInterServiceResponse();
                    responseData.ItemId = request.FormattedId;
                    responseData.IsUpdated = false;
                    responseData.ErrorMessage = "Invalid worker service response";
                }
                return responseData;
            }
            else
            {
                return new UpdateOperationInterServiceResponse { ItemId = request.FormattedId, IsUpdated = false, ErrorMessage = "Failed to reach worker service" };
            }
        }

        /// <summary>
        /// Same as UpdateElementChartColorAsync, aimed at the UpdateWirelessInterfaceChartColor
        /// action.
        /// </summary>
        public async Task<UpdateOperationInterServiceResponse> UpdateWirelessInterfaceChartColorAsync(ApplicationContext applicationContext, UpdateProductItemChartColorInterServiceRequest request)
        {
            _logger.LogDebug("CollectServiceInterface : Update Wireless Interface Chart Color " + request.FormattedId);

            using var response = await _httpClient.PostAsJsonSafeAsync(applicationContext.AssociatedWorkerServiceEndpointUrl + "/" + GetApiUrl() + "/UpdateWirelessInterfaceChartColor", request);
            if (response != null && response.IsSuccessStatusCode)
            {
                var responseData = await response.Content.ReadFromJsonAsync<UpdateOperationInterServiceResponse>();
                if (responseData == null)
                {
                    responseData = new UpdateOperationInterServiceResponse();
                    responseData.ItemId = request.FormattedId;
                    responseData.IsUpdated = false;
                    responseData.ErrorMessage = "Invalid worker service response";
                }
                return responseData;
            }
            else
            {
                return new UpdateOperationInterServiceResponse { ItemId = request.FormattedId, IsUpdated = false, ErrorMessage = "Failed to reach worker service" };
            }
        }

        /// <summary>
        /// Same as UpdateElementChartColorAsync, aimed at the UpdateNetworkInterfaceChartColor
        /// action.
        /// </summary>
        public async Task<UpdateOperationInterServiceResponse> UpdateNetworkInterfaceChartColorAsync(ApplicationContext applicationContext, UpdateProductItemChartColorInterServiceRequest request)
        {
            _logger.LogDebug("CollectServiceInterface : Update Network Interface Chart Color " + request.FormattedId);

            using var response = await _httpClient.PostAsJsonSafeAsync(applicationContext.AssociatedWorkerServiceEndpointUrl + "/" + GetApiUrl() + "/UpdateNetworkInterfaceChartColor", request);
            if (response != null && response.IsSuccessStatusCode)
            {
                var responseData = await response.Content.ReadFromJsonAsync<UpdateOperationInterServiceResponse>();
                if (responseData == null)
                {
                    responseData = new UpdateOperationInterServiceResponse();
                    responseData.ItemId = request.FormattedId;
                    responseData.IsUpdated = false;
                    responseData.ErrorMessage = "Invalid worker service response";
                }
                return responseData;
            }
            else
            {
                return new UpdateOperationInterServiceResponse { ItemId = request.FormattedId, IsUpdated = false, ErrorMessage = "Failed to reach worker service" };
            }
        }

        #endregion IInterServiceHttpInterface

        #region Inter Service Event Notifications

        /// <summary>
        /// Makes no HTTP call. It creates a default CollectSettingUpdated signal, uses its GetId
        /// result as the message Id and serializes the whole signal object into Payload.
        /// </summary>
        public void HandleCollectSettingChanges(ApplicationContext applicationContext)
        {
            _logger.LogDebug("CollectServiceInterface : Handle Collect Setting Changes");

            var collectSettingUpdatedInterServiceSignal = new CollectSettingUpdatedInterServiceSignal();
            // The context's client id is used twice, as the message's AssociatedClientId and as
            // Send's second argument. Nothing is read back after Send, so any delivery outcome
            // stays inside the signal client.
            _interServiceSignalClient.Send(
                new Communication.Data.InterServiceSignals.InterServiceSignalMessage()
                {
                    Id = collectSettingUpdatedInterServiceSignal.GetId(),
                    Payload = JsonSerializer.Serialize(collectSettingUpdatedInterServiceSignal),
                    AssociatedClientId = applicationContext.AssociatedClientId
                },
                applicationContext.AssociatedClientId
            );
        }

        /// <summary>
        /// Same as HandleCollectSettingChanges, but it sends a CatalogUpdated signal.
        /// </summary>
        public void HandleCatalogListChanges(ApplicationContext applicationContext)
        {
            _logger.LogDebug("CollectServiceInterface : Handle Catalog List Changes");

            var catalogUpdatedInterServiceSignal = new CatalogUpdatedInterServiceSignal();
            _interServiceSignalClient.Send(
                new Communication.Data.InterServiceSignals.InterServiceSignalMessage()
                {
                    Id = catalogUpdatedInterServiceSignal.GetId(),
                    Payload = JsonSerializer.Serialize(catalogUpdatedInterServiceSignal),
                    AssociatedClientId = applicationContext.AssociatedClientId
                },
                applicationContext.AssociatedClientId
            );
        }

        #endregion
        #endregion
    }
}
