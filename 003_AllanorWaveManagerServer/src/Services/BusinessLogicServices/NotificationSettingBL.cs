/*
 * Business logic for the notification settings, built on the generic BaseSettingBL, from which it
 * gets the current setting. Any settings change is reported first to the local notification
 * service and then broadcast to other services as a notification-setting-updated signal carrying
 * the client id. GetSmtpConnectionStatus uses the current SMTP settings to send one real test
 * email and turns the outcome into a status DTO with a message and a code.
 */
using Allanor.WaveManager.Communication.Data.InterServiceSignals;
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;
using Allanor.WaveManager.Server.Services.OperationalServiceInterfaces.NotificationServiceInterfaces;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.DTO.Tools;
using AutoMapper;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Text.Json;

namespace Allanor.WaveManager.Server.Services.BusinessLogicServices
{
    public class NotificationSettingBL : BaseSettingBL<NotificationSettingBL, NotificationSetting, NotificationSettingDTO>
    {
        private readonly IInterServiceSignalClient _interServiceSignalClient;
        private readonly INotificationServiceInterface _notificationServiceInterface;

        public NotificationSettingBL(ApplicationContext applicationContext, IMapper mapper, ILogger<NotificationSettingBL> logger, IStringLocalizer<NotificationSettingBL> localize, IOperationalRepository repository, IInterServiceSignalClient interServiceSignalClient, INotificationServiceInterface notificationServiceInterface)
            : base(applicationContext, mapper, logger, localize, repository)
        {
            _interServiceSignalClient = interServiceSignalClient;
            _notificationServiceInterface = notificationServiceInterface;
        }

        /// <summary>
        /// Same two-step order as for notification changes: local handling first, then the
        /// broadcast to all services.
        /// </summary>
        public override void HandleSettingChanges()
        {
            _notificationServiceInterface.HandleNotificationSettingChanges(_applicationContext);

            var notificationSettingUpdatedInterServiceSignal = new NotificationSettingUpdatedInterServiceSignal();

            var notificationSettingUpdatedInterServiceSignalMessage = new InterServiceSignalMessage
            {
                Id = notificationSettingUpdatedInterServiceSignal.GetId(),
                Payload = JsonSerializer.Serialize(notificationSettingUpdatedInterServiceSignal),
                AssociatedClientId = _applicationContext.AssociatedClientId
            };
            _interServiceSignalClient.SendToAll(notificationSettingUpdatedInterServiceSignalMessage);
        }

        /// <summary>
        /// Returns false for every setting, so this check never reports a setting as already
        /// existing.
        /// </summary>
        protected override bool IsSettingAlreadyExit(NotificationSetting setting)
        {
            return false;
        }

        /// <summary>
        /// The entity's own Id serves as the setting id.
        /// </summary>
        public override int GetSettingId(NotificationSetting setting)
        {
            return setting.Id;
        }

        /// <summary>
        /// Sends a plain-text UTF-8 test message from SmtpEmailFrom to SmtpEmailTo through the
        /// configured server and port. SSL follows IsSmtpSSLRequired, and username and password are
        /// attached only when IsSmtpAuthenticationRequired is set. A sent message returns code 220
        /// with "Email Sent"; any exception from the send, including a timeout, is logged with its
        /// message and returned as code 999 with a generic text.
        /// </summary>
        internal SmtpConnectionStatusResponseDTO GetSmtpConnectionStatus()
        {
            NotificationSetting notificationSetting = GetCurrentSetting();
            MailMessage mailMessage = new MailMessage(notificationSetting.SmtpEmailFrom, notificationSetting.SmtpEmailTo)
            {
                BodyEncoding = Encoding.UTF8,
                SubjectEncoding = Encoding.UTF8,
                IsBodyHtml = false,
                Subject = "[WaveManager - Smtp Server configuration test]",
                Body = "Test message from Wavemanager V3"
            };

            string smtpAddress = notificationSetting.SmtpServerName;
            int portNumber = notificationSetting.SmtpPort;
            // The using block disposes the client on both return paths.
            using (SmtpClient smtpClient = new SmtpClient(smtpAddress, portNumber))
            {
                // The client timeout is in milliseconds, so a server that does not respond fails
                // the test after 5 seconds.
                smtpClient.Timeout = 5000;
                smtpClient.EnableSsl = notificationSetting.IsSmtpSSLRequired;
                if (notificationSetting.IsSmtpAuthenticationRequired)
                {
                    smtpClient.Credentials = new NetworkCredential(notificationSetting.SmtpUsername, notificationSetting.SmtpPassword);
                }

                try
                {
                    smtpClient.Send(mailMessage);

                    _logger.LogDebug("NotificationSettingBL : Notification email test sent.");
                    return new SmtpConnectionStatusResponseDTO
                    {
                        Message = "Email Sent",
                        StatusCode = 220
                    };
                }
                catch (Exception ex)
                {
                    _logger.LogError("NotificationSettingBL : Cannot send notification email test, error: " + ex.Message);

                    return new SmtpConnectionStatusResponseDTO
                    {
                        Message = "An error has occurred. Please check the Smtp mail server configuration.",
                        StatusCode = 999
                    };
                }
            }
        }
    }
}
