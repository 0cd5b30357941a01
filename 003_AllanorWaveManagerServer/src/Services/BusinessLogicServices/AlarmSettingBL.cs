using AutoMapper;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Localization;

using Allanor.WaveManager.Communication.Data.InterServiceSignals;
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;
using Allanor.WaveManager.Server.Services.OperationalServiceInterfaces.AlarmServiceInterfaces;
using Allanor.WaveManager.Server.Services.OperationalServiceInterfaces.NotificationServiceInterfaces;
using Allanor.WaveManager.Shared.DTO.Settings;

using System.Text.Json;

namespace Allanor.WaveManager.Server.Services.BusinessLogicServices
{
    /// <summary>
    /// Business logic for managing alarm settings and related notifications.
    /// </summary>
    public class AlarmSettingBL : BaseSettingBL<AlarmSettingBL, AlarmSetting, AlarmSettingDTO>
    {
        /// <summary>
        /// This client is shared by both broadcasts in HandleSettingChanges.
        /// </summary>
        private readonly IInterServiceSignalClient _interServiceSignalClient;
        /// <summary>
        /// Alarm service interface for applying alarm logic.
        /// </summary>
        private readonly IAlarmServiceInterface _alarmServiceInterface;

        /// <summary>
        /// Notification service interface for handling notification updates.
        /// </summary>
        private readonly INotificationServiceInterface _notificationServiceInterface;

        /// <summary>
        /// Constructor: injects dependencies.
        /// </summary>
        public AlarmSettingBL(
            ApplicationContext applicationContext,
            IMapper mapper,
            ILogger<AlarmSettingBL> logger,
            IStringLocalizer<AlarmSettingBL> localize,
            IOperationalRepository repository,
            IInterServiceSignalClient interServiceSignalClient,
            IAlarmServiceInterface alarmServiceInterface,
            INotificationServiceInterface notificationServiceInterface) : base(applicationContext, mapper, logger, localize, repository)
        {
            _interServiceSignalClient = interServiceSignalClient;
            _alarmServiceInterface = alarmServiceInterface;
            _notificationServiceInterface = notificationServiceInterface;
        }

        /// <summary>
        /// Handles post-save operations: applies alarm logic and updates notification state.
        /// </summary>
        public override void HandleSettingChanges()
        {
            // Alarm rules are re-applied before notification rules, and both run before any signal
            // is sent. An exception in either call stops the method before other services hear of
            // the change.
            _alarmServiceInterface.HandleAlarmSettingChanges(_applicationContext);
            _notificationServiceInterface.HandleNotificationChanges(_applicationContext);

            {
                //Notify all services that alarm settings have been updated
                AlarmSettingUpdatedInterServiceSignal signal = new AlarmSettingUpdatedInterServiceSignal();

                // This is built the same way as the account setting message: the signal's Id, a
                // JSON payload and the current associated client id.
                InterServiceSignalMessage message = new InterServiceSignalMessage()
                {
                    Id = signal.GetId(),
                    Payload = JsonSerializer.Serialize(signal),
                    AssociatedClientId = this._applicationContext.AssociatedClientId
                };

                // This is the first of two broadcasts, so receivers see the alarm update before
                // the notification update from this method.
                this._interServiceSignalClient.SendToAll(message);
            }

            {
                //Notifies all services that notification need to be updated after alarm settings changes
                NotificationUpdatedInterServiceSignal signal = new NotificationUpdatedInterServiceSignal();

                // Notifications are signalled separately even though the change was to alarm
                // settings. Services listening only for notification updates still react to it.
                InterServiceSignalMessage message = new InterServiceSignalMessage()
                {
                    Id = signal.GetId(),
                    Payload = JsonSerializer.Serialize(signal),
                    AssociatedClientId = this._applicationContext.AssociatedClientId
                };

                // This is sent last, after the notification rules have already been re-applied
                // locally.
                this._interServiceSignalClient.SendToAll(message);
            }
        }

        /// <summary>
        /// Checks for duplicate setting by group, product, and type.
        /// </summary>
        protected override bool IsSettingAlreadyExit(AlarmSetting setting)
        {
            // A match needs all three of group, product and type to be equal. A setting differing
            // in any one of them counts as distinct. Only the first match is fetched, because
            // existence is all that matters.
            var exists = _repository.Where<AlarmSetting>(a =>
                a.GroupId == setting.GroupId &&
                a.ProductId == setting.ProductId &&
                a.Type == setting.Type)
                .FirstOrDefault();

            // True means some stored alarm setting already has this group, product and type
            // combination.
            return exists != null;
        }

        /// <summary>
        /// Returns the ID of the given AlarmSetting.
        /// </summary>
        public override int GetSettingId(AlarmSetting setting) => setting.Id;
    }
}
