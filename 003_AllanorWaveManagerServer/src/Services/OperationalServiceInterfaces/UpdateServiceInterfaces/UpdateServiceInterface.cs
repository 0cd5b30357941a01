/*
 * Handles update-related traffic between the server and the worker service tied to an application
 * context. HandleUpdateListChanges sends an "update list changed" signal to the context's client
 * through the inter-service signal client. CreateMultipleIPAddressUpdatesAsync posts a batch of
 * local IP address update requests to the worker over HTTP and returns one creation result per
 * request item. When that call fails it builds the failure results itself instead of throwing.
 */
using Allanor.WaveManager.Communication.Data.InterServiceSignals;

using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data.Operational.Contexts;

using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Updates;
using Allanor.WaveManager.Shared.Extensions;
using System.Net.Http.Json;
using System.Text.Json;

namespace Allanor.WaveManager.Server.Services.OperationalServiceInterfaces.UpdateServiceInterfaces
{
    public class UpdateServiceInterface : IUpdateServiceInterface
    {
        private readonly ILogger<UpdateServiceInterface> _logger;
        private readonly HttpClient _httpClient;
        private readonly IInterServiceSignalClient _interServiceSignalClient;

        public UpdateServiceInterface(ILogger<UpdateServiceInterface> logger, IHttpClientFactory httpClientFactory, IInterServiceSignalClient interServiceSignalClient)
        {
            _logger = logger;
            _httpClient = httpClientFactory.CreateClient();
            _interServiceSignalClient = interServiceSignalClient;
        }

        public int InitializationOrder => 5;
        public string Name => nameof(UpdateServiceInterface);
        public static string API_URL => "api/UpdateService";

        public void Initialize()
        {
            _logger.LogDebug("Initialize UpdateServiceInterface");
        }

        public void Start()
        {
            _logger.LogDebug("Start UpdateServiceInterface");
        }

        public void Stop()
        {
            _logger.LogDebug("Stop UpdateServiceInterface");
        }

        public string GetApiUrl()
        {
            return UpdateServiceInterface.API_URL;
        }

        /// <summary>
        /// Builds the message the same way as the notification handlers: the Id comes from the
        /// signal, the Payload is its JSON, and it is sent to AssociatedClientId, where the
        /// null-forgiving operator does not stop a null from being passed.
        /// </summary>
        public void HandleUpdateListChanges(ApplicationContext applicationContext)
        {
            _logger.LogDebug("UpdateServiceInterface : Update List Updated.");
            UpdateUpdatedInterServiceSignal interServiceSignal = new();
            var message = new InterServiceSignalMessage()
            {
                Id = interServiceSignal.GetId(),
                Payload = JsonSerializer.Serialize(interServiceSignal),
                AssociatedClientId = applicationContext.AssociatedClientId
            };
            _interServiceSignalClient.Send(message, applicationContext.AssociatedClientId!);
        }

        /// <summary>
        /// Returns the worker's own result when it answers successfully, and otherwise marks every
        /// request item as not created.
        /// </summary>
        public async Task<CreateMultipleOperationResponseDTO> CreateMultipleIPAddressUpdatesAsync(
            ApplicationContext applicationContext,
            MultipleLocalIPAddressUpdateRequestDTO dto)
        {
            _logger.LogDebug("UpdateServiceInterface : Update List IPAdress.");

            // Posts the DTO as it is to {endpoint}/api/UpdateService/IPAddress; unlike the license
            // calls, there is no inter-service request wrapper.
            var response = await _httpClient.PostAsJsonSafeAsync(
                applicationContext.AssociatedWorkerServiceEndpointUrl + "/" + GetApiUrl() + "/IPAddress",
                dto);

            if (response is { IsSuccessStatusCode: true })
            {
                var interResponse = await response.Content.ReadFromJsonAsync<CreateMultipleOperationResponseDTO>();
                // A success status with a JSON null body gives an error response built from the Id
                // of each request item.
                return interResponse ?? CreateMultipleOperationResponseDTO.GetErrorResponse(
                    dto.RequestItems.Select(r => r.Id), "Invalid worker service response");
            }

            // Only the unreachable case is logged as an error; the null-body case above returns
            // without logging.
            _logger.LogError("WorkerService unreachable for IPAddressUpdates");

            // Builds the failed entries inline, setting both ItemId and ForItemId to the item's
            // Id; for request items with Ids 4 and 9 this gives two entries with IsCreated false
            // and "Cannot reach worker service".
            return new CreateMultipleOperationResponseDTO
            {
                CreateOperationResponses = dto.RequestItems.ToList().Select(i => new CreateOperationResponseDTO
                {
                    ItemId = i.Id,
                    ForItemId = i.Id,
                    IsCreated = false,
                    ErrorMessage = "Cannot reach worker service"
                }).ToArray()
            };
        }
    }
}
