/*
 * Server-side handle for the alarm service, sorted sixth during startup. Its lifecycle methods
 * only log. HandleAlarmSettingChanges sends an alarm-settings-updated signal through the
 * inter-service signal client rather than over HTTP.
 */
using Allanor.WaveManager.Communication.Data.InterServiceSignals;
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data.Operational.Contexts;

namespace Allanor.WaveManager.Server.Services.OperationalServiceInterfaces.AlarmServiceInterfaces
{
	public class AlarmServiceInterface
		: IAlarmServiceInterface
	{
		private readonly ILogger<AlarmServiceInterface> _logger;
		private readonly HttpClient _httpClient;
		private readonly IInterServiceSignalClient _interServiceSignalClient;

		public AlarmServiceInterface(ILogger<AlarmServiceInterface> logger, IHttpClientFactory httpClientFactory, IInterServiceSignalClient interServiceSignalClient)
		{
			_logger = logger;
			_httpClient = httpClientFactory.CreateClient();
			_interServiceSignalClient = interServiceSignalClient;
		}

		public int InitializationOrder => 6;

		public string Name => nameof(AlarmServiceInterface);

		public static string API_URL { get => "api/AlarmService"; }

		public void Initialize()
		{
			_logger.LogDebug($"{nameof(AlarmServiceInterface)} is initialized.");
		}

		public void Start()
		{
			_logger.LogDebug($"{nameof(AlarmServiceInterface)} is started.");
		}

		public void Stop()
		{
			_logger.LogDebug($"{nameof(AlarmServiceInterface)} is stopped.");
		}

		public string GetApiUrl() => API_URL;

		/// <summary>
		/// Builds a new, empty signal each time. The message carries that signal's id, with the
		/// signal serialized to JSON as the payload. The context's client id is set both inside the
		/// message and as the target argument to Send.
		/// </summary>
		public void HandleAlarmSettingChanges(ApplicationContext applicationContext)
		{
			_logger.LogDebug($"{nameof(AlarmServiceInterface)} : Alarm settings updated.");

			AlarmSettingUpdatedInterServiceSignal alarmSettingUpdatedInterServiceSignal = new AlarmSettingUpdatedInterServiceSignal();
			_interServiceSignalClient.Send
			(
				new InterServiceSignalMessage()
				{
					Id = alarmSettingUpdatedInterServiceSignal.GetId(),
					Payload = System.Text.Json.JsonSerializer.Serialize(alarmSettingUpdatedInterServiceSignal),
					AssociatedClientId = applicationContext.AssociatedClientId
				},
				applicationContext.AssociatedClientId
			);
		}
	}

}
