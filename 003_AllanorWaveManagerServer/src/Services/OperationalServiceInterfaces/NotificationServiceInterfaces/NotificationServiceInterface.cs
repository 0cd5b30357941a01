/*
 * Sends change signals to the client identified by the application context through the
 * inter-service signal client, not through an HTTP call to the worker. Each handler creates a new
 * signal object and wraps it in an InterServiceSignalMessage whose Id comes from the signal and
 * whose Payload is the signal serialized as JSON. The message carries AssociatedClientId and is
 * also sent to that id. Initialize, Start and Stop only log.
 */
using Allanor.WaveManager.Communication.Data.InterServiceSignals;
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data.Operational.Contexts;
using System.Text.Json;

namespace Allanor.WaveManager.Server.Services.OperationalServiceInterfaces.NotificationServiceInterfaces
{
    public class NotificationServiceInterface : INotificationServiceInterface
    {
        private readonly ILogger<NotificationServiceInterface> _logger;
        private readonly HttpClient _httpClient;
        private readonly IInterServiceSignalClient _interServiceSignalClient;

        public NotificationServiceInterface(ILogger<NotificationServiceInterface> logger, IHttpClientFactory httpClientFactory,IInterServiceSignalClient interServiceSignalClient)
        {
            _logger = logger;
            _httpClient = httpClientFactory.CreateClient();
            _interServiceSignalClient = interServiceSignalClient;
        }

        public int InitializationOrder => 7;
        public string Name => nameof(NotificationServiceInterface);
        public static string API_URL => "api/NotificationService";

        public void Initialize()
        {
            _logger.LogDebug("NotificationServiceInterface is initialized.");
        }

        public void Start()
        {
            _logger.LogDebug("NotificationServiceInterface is started.");
        }

        public void Stop()
        {
            _logger.LogDebug("NotificationServiceInterface is stopped.");
        }

        public string GetApiUrl()
        {
            return NotificationServiceInterface.API_URL;
        }

        /// <summary>
        /// Settings changes and list changes use separate signal types, so the two handlers send
        /// messages with different Ids.
        /// </summary>
        public void HandleNotificationSettingChanges(ApplicationContext applicationContext)
        {
            _logger.LogDebug("NotificationService : Notification Setting Updated.");

            NotificationSettingUpdatedInterServiceSignal interServiceSignal = new NotificationSettingUpdatedInterServiceSignal();
            // The client id is put both inside the message and in the Send target, so the message
            // records the client it was sent to.
            var message = new InterServiceSignalMessage()
            {
                Id = interServiceSignal.GetId(),
                Payload = JsonSerializer.Serialize(interServiceSignal),
                AssociatedClientId = applicationContext.AssociatedClientId
            };
            // The null-forgiving operator only silences the compiler; a null AssociatedClientId is
            // passed on to Send unchanged.
            _interServiceSignalClient.Send(message, applicationContext.AssociatedClientId!);
        }

        /// <summary>
        /// Same steps as the settings handler, but with NotificationUpdatedInterServiceSignal,
        /// signalling that the notification list changed.
        /// </summary>
        public void HandleNotificationChanges(ApplicationContext applicationContext)
        {
            _logger.LogDebug("NotificationServiceInterface : Notification List Updated.");

            NotificationUpdatedInterServiceSignal interServiceSignal = new NotificationUpdatedInterServiceSignal();

            var message = new InterServiceSignalMessage()
            {
                Id = interServiceSignal.GetId(),
                Payload = JsonSerializer.Serialize(interServiceSignal),
                AssociatedClientId = applicationContext.AssociatedClientId
            };
            _interServiceSignalClient.Send(message, applicationContext.AssociatedClientId!);
        }
    }
}
