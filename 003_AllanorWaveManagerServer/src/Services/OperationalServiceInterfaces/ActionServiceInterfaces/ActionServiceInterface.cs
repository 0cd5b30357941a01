/*
 * Forwards action requests from the server to the worker service tied to an application context.
 * Each call POSTs JSON to {AssociatedWorkerServiceEndpointUrl}/api/ActionService/{operation} and
 * reads a JSON TActionResult back. Every method follows one pattern. A null or non-success
 * response becomes a Failed result saying the worker cannot be reached. A success whose body
 * deserializes to null becomes a Failed result saying the data is invalid. The batch operations
 * return one such result per request item id. The lifecycle methods only log.
 */
using Allanor.WaveManager.Communication.Data.InterServiceRequests;
using Allanor.WaveManager.Communication.Data.InterServiceSignals;
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data.Operational.Actions;
using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Shared.Extensions;

namespace Allanor.WaveManager.Server.Services.OperationalServiceInterfaces.ActionServiceInterfaces
{
	public class ActionServiceInterface
		: IActionServiceInterface
	{
		private readonly ILogger<ActionServiceInterface> _logger;
		/// <summary>
		/// Created once from the factory and reused for every request; each method builds its full
		/// URL from the context's endpoint.
		/// </summary>
		private readonly HttpClient _httpClient;
		private readonly IInterServiceSignalClient _interServiceSignalClient;

		public ActionServiceInterface(ILogger<ActionServiceInterface> logger, IHttpClientFactory httpClientFactory, IInterServiceSignalClient interServiceSignalClient)
		{
			_logger = logger;
			_httpClient = httpClientFactory.CreateClient();
			_interServiceSignalClient = interServiceSignalClient;
		}

		/// <summary>
		/// Sort key used by the scheduler. A value of 4 places this interface after lower values
		/// and before the alarm interface at 6.
		/// </summary>
		public int InitializationOrder => 4;

		public string Name => nameof(ActionServiceInterface);

		/// <summary>
		/// Route prefix inserted between the worker endpoint and the operation name. For an
		/// endpoint E, the ping call posts to E/api/ActionService/RunPingTest.
		/// </summary>
		public static string API_URL { get => "api/ActionService"; }

		public void Initialize()
		{
			_logger.LogDebug($"Initialize {nameof(ActionServiceInterface)}");
		}

		public void Start()
		{
			_logger.LogDebug($"Start {nameof(ActionServiceInterface)}");
		}

		public void Stop()
		{
			_logger.LogDebug($"Stop {nameof(ActionServiceInterface)}");
		}

		public string GetApiUrl() => API_URL;

		/// <summary>
		/// Posts the upload request to the worker's UploadReferenceConfiguration route and returns
		/// the worker's string result unchanged when it can be read.
		/// </summary>
		public async Task<TActionResult<string>> UploadReferenceConfigurationAsync(ApplicationContext applicationContext, UploadReferenceConfigurationInterServiceRequest request)
		{
			_logger.LogDebug($"{nameof(UploadReferenceConfigurationAsync)}. for product {request.ProductId}");

			// call interService post request
			HttpResponseMessage? httpResponseMessage = await _httpClient.PostAsJsonSafeAsync<UploadReferenceConfigurationInterServiceRequest>($"{applicationContext.AssociatedWorkerServiceEndpointUrl}/{GetApiUrl()}/UploadReferenceConfiguration", request);
			// Splits failures two ways. A null response or a non-2xx status gives "Cannot reach
			// worker service". A 2xx whose JSON body is null gives "Invalid worker service data".
			// A body that is not valid JSON is not covered by this fallback, because
			// ReadFromJsonAsync throws in that case.
			if (httpResponseMessage != null && httpResponseMessage.IsSuccessStatusCode == true)
			{
				return await httpResponseMessage.Content.ReadFromJsonAsync<TActionResult<string>>() ?? new TActionResult<string>()
				{
					State = Shared.Enums.ECommanState.Failed,
					ErrorMessage = "Invalid worker service data",
				};
			}
			else
			{
				// worker service unreachable
				return new TActionResult<string>()
				{
					State = Shared.Enums.ECommanState.Failed,
					ErrorMessage = "Cannot reach worker service",
				};
			}
		}

		/// <summary>
		/// Requests the current Wi-Fi scan for one product and wireless interface. On success the
		/// list comes straight from the worker's response.
		/// </summary>
		public async Task<TActionResult<List<WiFiScanItem>>> GetCurrentWiFiScanDataAsync(ApplicationContext applicationContext, GetCurrentWiFiScanDataInterServiceRequest request)
		{
			_logger.LogDebug($"GetCurrentWiFiScanData. for product {request.ProductId} && wireless interface {request.WirelessInterfaceName}");

			// call interService post request
			HttpResponseMessage? httpResponseMessage = await _httpClient.PostAsJsonSafeAsync<GetCurrentWiFiScanDataInterServiceRequest>($"{applicationContext.AssociatedWorkerServiceEndpointUrl}/{GetApiUrl()}/GetCurrentWiFiScanData", request);
			if (httpResponseMessage != null && httpResponseMessage.IsSuccessStatusCode == true)
			{
				return await httpResponseMessage.Content.ReadFromJsonAsync<TActionResult<List<WiFiScanItem>>>() ?? new TActionResult<List<WiFiScanItem>>()
				{
					State = Shared.Enums.ECommanState.Failed,
					ErrorMessage = "Invalid worker service data",
				};
			}
			else
			{
				// worker service unreachable
				return new TActionResult<List<WiFiScanItem>>()
				{
					State = Shared.Enums.ECommanState.Failed,
					ErrorMessage = "Cannot reach worker service",
				};
			}
		}

		/// <summary>
		/// The fallback lists are built from request.ItemIds, one Failed entry per id in the same
		/// order, so three ids produce three failures. On success the list is returned exactly as
		/// the worker sent it.
		/// </summary>
		public async Task<List<TActionResult<object>>> UpdateMultipleLedTrackingStatusesAsync(ApplicationContext applicationContext, UpdateMultipleLedTrackingStatusesInterServiceRequest request)
		{
			_logger.LogDebug($"UpdateMultipleLedTrackingStatuses isActive {request.IsActive}");

			// call interService post request
			HttpResponseMessage? httpResponseMessage = await _httpClient.PostAsJsonSafeAsync<UpdateMultipleLedTrackingStatusesInterServiceRequest>($"{applicationContext.AssociatedWorkerServiceEndpointUrl}/{GetApiUrl()}/UpdateMultipleLedTrackingStatuses", request);
			if (httpResponseMessage != null && httpResponseMessage.IsSuccessStatusCode == true)
			{
				return await httpResponseMessage.Content.ReadFromJsonAsync<List<TActionResult<object>>>() ?? request.ItemIds.Select(p => new TActionResult<object>()
				{
					State = Shared.Enums.ECommanState.Failed,
					ErrorMessage = "Invalid worker service data",
				}).ToList();
			}
			else
			{
				// worker service unreachable
				return request.ItemIds.Select(p => new TActionResult<object>()
				{
					State = Shared.Enums.ECommanState.Failed,
					ErrorMessage = "Cannot reach worker service",
				}).ToList();
			}
		}

		/// <summary>
		/// Asks the worker to ping TargetIPAddress from the source product. The outcome is carried
		/// as a string result.
		/// </summary>
		public async Task<TActionResult<string>> RunPingTestAsync(ApplicationContext applicationContext, RunPingTestInterServiceRequest request)
		{
			_logger.LogDebug($"RunPingTest. for product {request.SourceProductId} && host {request.TargetIPAddress}");

			// call interService post request
			HttpResponseMessage? httpResponseMessage = await _httpClient.PostAsJsonSafeAsync<RunPingTestInterServiceRequest>($"{applicationContext.AssociatedWorkerServiceEndpointUrl}/{GetApiUrl()}/RunPingTest", request);
			if (httpResponseMessage != null && httpResponseMessage.IsSuccessStatusCode == true)
			{
				return await httpResponseMessage.Content.ReadFromJsonAsync<TActionResult<string>>() ?? new TActionResult<string>()
				{
					State = Shared.Enums.ECommanState.Failed,
					ErrorMessage = "Invalid worker service data",
				};
			}
			else
			{
				// worker service unreachable
				return new TActionResult<string>()
				{
					State = Shared.Enums.ECommanState.Failed,
					ErrorMessage = "Cannot reach worker service",
				};
			}
		}

		/// <summary>
		/// Asks the worker to run a traceroute from the product to the given host, using the same
		/// single-result failure handling as the other methods.
		/// </summary>
		public async Task<TActionResult<string>> RunTracerouteTestAsync(ApplicationContext applicationContext, RunTracerouteTestInterServiceRequest request)
		{
			_logger.LogDebug($"RunTracerouteTest. for product {request.ProductId} && host {request.Host}");

			// call interService post request
			HttpResponseMessage? httpResponseMessage = await _httpClient.PostAsJsonSafeAsync<RunTracerouteTestInterServiceRequest>($"{applicationContext.AssociatedWorkerServiceEndpointUrl}/{GetApiUrl()}/RunTracerouteTest", request);
			if (httpResponseMessage != null && httpResponseMessage.IsSuccessStatusCode == true)
			{
				return await httpResponseMessage.Content.ReadFromJsonAsync<TActionResult<string>>() ?? new TActionResult<string>()
				{
					State = Shared.Enums.ECommanState.Failed,
					ErrorMessage = "Invalid worker service data",
				};
			}
			else
			{
				// worker service unreachable
				return new TActionResult<string>()
				{
					State = Shared.Enums.ECommanState.Failed,
					ErrorMessage = "Cannot reach worker service",
				};
			}
		}

		/// <summary>
		/// Starts a bandwidth test between a client product and a server product at
		/// ServerIPAddress. Both products travel in the single request to one worker endpoint.
		/// </summary>
		public async Task<TActionResult<string>> RunBandwidthTestAsync(ApplicationContext applicationContext, RunBandwidthTestInterServiceRequest request)
		{
			_logger.LogDebug($"RunBandwidthTest. for client product {request.ClientProductId} && server product {request.ServerProductId} && serverIPAddress {request.ServerIPAddress}");

			// call interService post request
			HttpResponseMessage? httpResponseMessage = await _httpClient.PostAsJsonSafeAsync<RunBandwidthTestInterServiceRequest>($"{applicationContext.AssociatedWorkerServiceEndpointUrl}/{GetApiUrl()}/RunBandwidthTest", request);
			if (httpResponseMessage != null && httpResponseMessage.IsSuccessStatusCode == true)
			{
				return await httpResponseMessage.Content.ReadFromJsonAsync<TActionResult<string>>() ?? new TActionResult<string>()
				{
					State = Shared.Enums.ECommanState.Failed,
					ErrorMessage = "Invalid worker service data",
				};
			}
			else
			{
				// worker service unreachable
				return new TActionResult<string>()
				{
					State = Shared.Enums.ECommanState.Failed,
					ErrorMessage = "Cannot reach worker service",
				};
			}
		}

		/// <summary>
		/// Requests a DNS test of the host for the product. The request's Code field is logged and
		/// sent along with the other fields.
		/// </summary>
		public async Task<TActionResult<string>> RunDnsTestAsync(ApplicationContext applicationContext, RunDnsTestInterServiceRequest request)
		{
			_logger.LogDebug($"RunDnsTest. for product {request.ProductId} && host {request.Host} && code {request.Code}");

			// call interService post request
			HttpResponseMessage? httpResponseMessage = await _httpClient.PostAsJsonSafeAsync<RunDnsTestInterServiceRequest>($"{applicationContext.AssociatedWorkerServiceEndpointUrl}/{GetApiUrl()}/RunDnsTest", request);
			if (httpResponseMessage != null && httpResponseMessage.IsSuccessStatusCode == true)
			{
				return await httpResponseMessage.Content.ReadFromJsonAsync<TActionResult<string>>() ?? new TActionResult<string>()
				{
					State = Shared.Enums.ECommanState.Failed,
					ErrorMessage = "Invalid worker service data",
				};
			}
			else
			{
				// worker service unreachable
				return new TActionResult<string>()
				{
					State = Shared.Enums.ECommanState.Failed,
					ErrorMessage = "Cannot reach worker service",
				};
			}
		}

		/// <summary>
		/// Reboots several products in one call and returns one result per item. Unlike the other
		/// methods, it logs nothing before posting.
		/// </summary>
		public async Task<List<TActionResult<object>>> RebootMultipleProductsAsync(ApplicationContext applicationContext, MultipleUpdateOperationInterServiceRequest request)
		{
			// call interService post request
			HttpResponseMessage? httpResponseMessage = await _httpClient.PostAsJsonSafeAsync<MultipleUpdateOperationInterServiceRequest>($"{applicationContext.AssociatedWorkerServiceEndpointUrl}/{GetApiUrl()}/RebootMultipleProducts", request);
			if (httpResponseMessage != null && httpResponseMessage.IsSuccessStatusCode == true)
			{
				return await httpResponseMessage.Content.ReadFromJsonAsync<List<TActionResult<object>>>() ?? request.ItemIds.Select(p => new TActionResult<object>()
				{
					State = Shared.Enums.ECommanState.Failed,
					ErrorMessage = "Invalid worker service data",
				}).ToList();
			}
			else
			{
				// worker service unreachable
				return request.ItemIds.Select(p => new TActionResult<object>()
				{
					State = Shared.Enums.ECommanState.Failed,
					ErrorMessage = "Cannot reach worker service",
				}).ToList();
			}
		}
	}
}
