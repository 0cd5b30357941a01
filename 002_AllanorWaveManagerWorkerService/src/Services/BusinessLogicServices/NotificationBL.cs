/*
 * Keeps Notification records in the operational repository and delivers alerts in two ways: a
 * desktop popup sent as an inter-service signal, and an email sent through the email service.
 * Every change to stored notifications, including the per-product delete, is followed by a
 * NotificationUpdated broadcast. Signals carry the event id, the event as JSON, and this client's
 * id from the launch settings.
 */
using System.Linq.Expressions;
using System.Text.Json;
using Allanor.WaveManager.Communication.Data.InterServiceSignals;
using Allanor.WaveManager.Communication.Services.EmailServices;
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Operational.Notifications;
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;
using Allanor.WaveManager.Data.Services.LaunchSettingServices;
using Microsoft.Extensions.Localization;

namespace Allanor.WaveManager.WorkerService.Services.BusinessLogicServices
{
    public class NotificationBL: IWmWorkerBL
    {
        private readonly ILogger<NotificationBL> _logger;
        private readonly IStringLocalizer<NotificationBL> _localize;
        private readonly IOperationalRepository _repository;
        private readonly IInterServiceSignalClient _interServiceSignalClient;
        private readonly IEmailService _emailService;

        public NotificationBL(IStringLocalizer<NotificationBL> localize, ILogger<NotificationBL> logger, IOperationalRepository repository,
            IInterServiceSignalClient interServiceSignalClient, IEmailService emailService)
        {
            _logger = logger;
            _localize = localize;
            _repository = repository;
            _interServiceSignalClient = interServiceSignalClient;
            _emailService = emailService;
        }

        internal List<Notification> GetAllNotifications()
        {
            return _repository.GetAll<Notification>();
        }

        /// <summary>
        /// Returns the object that Insert hands back rather than the argument, and broadcasts only
        /// after the insert has returned.
        /// </summary>
        internal Notification AddNotification(Notification notification)
        {
            var newNotification = _repository.Insert(notification);
            HandleNotificationChanges();
            
            return newNotification;
        }

        internal void UpdateNotification(Notification notification)
        {
            _repository.Update(notification);
            HandleNotificationChanges();
        }

        /// <summary>
        /// Product may be null, which gives a null ProductId, but AlarmSetting is dereferenced
        /// directly and must be set. The description comes from the notification's
        /// GetDescription().
        /// </summary>
        internal void SendPopup(BaseNotification baseNotification)
        {
            var @event = new AlarmDesktopNotificationInterServiceSignal()
            {
                ProductId = baseNotification.Product?.Id,
                AlarmSettingId = baseNotification.AlarmSetting.Id,
                Description = baseNotification.GetDescription()
            };
            _interServiceSignalClient.SendToAll(new InterServiceSignalMessage()
            {
                Id = @event.GetId(),
                Payload = JsonSerializer.Serialize(@event),
                AssociatedClientId = LaunchSettingService.GetClientId(),
            });
        }

        /// <summary>
        /// Wraps the body in a fixed letter text and sends it to the SmtpEmailTo address of the
        /// given setting; the subject is passed through unchanged.
        /// </summary>
        internal void SendEmail(string subject, string body, NotificationSetting currentNotificationSetting)
        {
            string emailTemplate = $"Dear,\n\r" +
                                   $"This is to notify you that : {body}.\n\r" +
                                   $"We appreciate your prompt attention to this matter.\n\r" +
                                   $"Best regards,\n\r" +
                                   $"ALLANOR\n" +
                                   $"1 Sample Street\n" +
                                   $"00000 Sampletown - Country";

            // The send runs on the thread pool and is not awaited, so SendEmail returns at once
            // and the returned result and any exception stay inside that task.
            Task.Run(async () =>
            {
                var result = await _emailService.TryToSendEmailAsync(currentNotificationSetting.SmtpEmailTo, subject,
                    emailTemplate, false);
                return result;
            });
        }

        /// <summary>
        /// Removes every notification whose ProductId equals productId, then broadcasts once even
        /// when none matched.
        /// </summary>
        internal void PrepareProductDeletion(string productId)
        {
            _repository.DeleteWhere<Notification>(n => n.ProductId == productId);
            HandleNotificationChanges();
        }

        public void HandleNotificationChanges()
        {
            var @event = new NotificationUpdatedInterServiceSignal();
            _interServiceSignalClient.SendToAll(new InterServiceSignalMessage()
            {
                Id = @event.GetId(),
                Payload = JsonSerializer.Serialize(@event),
                AssociatedClientId = LaunchSettingService.GetClientId(),
            });
        }
    }
}
