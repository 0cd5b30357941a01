/*
 * Tracks alarm notifications and decides, for each incoming alarm, whether to create a new
 * notification or count another occurrence of an open one. Initialize loads the current
 * notification setting and the notification list from the database, and callers report later
 * changes through the Handle methods. A static lock guards the cached list for matching, adding,
 * removing and reloading. Initialize must run before any other member, since the setting and its
 * business object are only set there.
 */
using Allanor.WaveManager.Server.Models;
using Allanor.WaveManager.Server.Services.Notifications;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Allanor.WaveManager.Server.Services.OperationalServices;

public class NotificationService : IOperationalService
{
    #region Fields

    private readonly IServiceProvider _rootServiceProvider;
    private readonly ILogger<NotificationService> _logger;
    private BusinessLogicServices.NotificationSettingBL _notificationSettingBL;
    private NotificationSetting _currentNotificationSetting;
    /// <summary>
    /// In-memory copy of the stored notifications, replaced wholesale by MergeNotificationsFromDB
    /// and appended to by SaveNewNotification.
    /// </summary>
    private List<Notification> _currentNotifications { get; set; } = new();

    /// <summary>
    /// Static, so the lock is shared by every instance of this class.
    /// </summary>
    private static Object lockobj = new();
    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="NotificationService"/> class.
    /// </summary>
    /// <param name="logger">The logging service.</param>
    public NotificationService(IServiceProvider serviceProvider, ILogger<NotificationService> logger)
    {
        _rootServiceProvider = serviceProvider;
        _logger = logger;
    }
    #endregion

    #region IOperationalService members

    /// <inheritdoc />
    public int InitializationOrder => 5;

    /// <inheritdoc />
    public string Name => nameof(NotificationService);

    /// <inheritdoc />
    public void Initialize()
    {
        _logger.LogDebug("NotificationService is initialized.");
        // Resolved from the root provider rather than a scope and kept for the lifetime of this
        // service.
        _notificationSettingBL = _rootServiceProvider.GetRequiredService<BusinessLogicServices.NotificationSettingBL>();
        _currentNotificationSetting = _notificationSettingBL.GetCurrentNotificationSetting();
        MergeNotificationsFromDB();
    }

    public void Start()
    {
        _logger.LogDebug("NotificationService is started.");
    }

    public void Stop()
    {
        _logger.LogDebug("NotificationService is stopped.");
    }

    #endregion

    #region Public members

    internal void HandleNotificationSettingChanges()
    {
        _logger.LogDebug("NotificationService : Notification Setting Updated.");

        // Only the setting is reloaded; the cached notification list is left as is.
        _currentNotificationSetting = _notificationSettingBL.GetCurrentNotificationSetting();
    }

    internal void HandleNotificationListChanges()
    {
        _logger.LogDebug("NotificationService : Notification List Updated.");
        MergeNotificationsFromDB();
    }

    /// <summary>
    /// Called from HandleNewNotification while the lock is held. The new row is cached only after
    /// AddNotification succeeds, and any exception is logged, not thrown.
    /// </summary>
    internal void SaveNewNotification(BaseNotification baseNotification)
    {
        try
        {
            //save to db
            using (var scope = _rootServiceProvider.CreateScope())
            {
                var _notificationBL = scope.ServiceProvider.GetService<BusinessLogicServices.NotificationBL>();

                Notification addedNotification = _notificationBL.AddNotification(new Notification()
                {
                    AlarmType = baseNotification.AlarmSetting.Type,
                    IsClosed = false,
                    Description = baseNotification.GetTitle(),
                    CreationDateTime_Utc = baseNotification.CreationDateTime_Utc,
                    TriggerDateTime_Utc = baseNotification.TriggerDateTime_Utc,
                    FunctionId = baseNotification.FunctionId,
                    AlarmSettingId = baseNotification.AlarmSetting.Id,
                    ProductId = baseNotification.Product.Id,
                    OccurrencesNumber = 1
                });

                // Cached here so the next matching alarm finds it and raises the count instead of
                // creating a duplicate.
                _currentNotifications.Add(addedNotification);

                // Popup and email are each gated by the current setting; both can fire for the
                // same notification.
                if (_currentNotificationSetting.IsDesktopNotificationEnabled)
                {
                    _notificationBL.SendPopup(baseNotification.Product, baseNotification.AlarmSetting);
                }

                if (_currentNotificationSetting.IsEmailNotificationEnabled)
                {
                    _notificationBL.SendEmail(baseNotification.GetTitle(), baseNotification.GetDescription(), _currentNotificationSetting);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError("NotificationService : Cannot save new notification, error: " + ex.Message);
        }
    }

    /// <summary>
    /// Persists the given object as is; failures are logged and swallowed.
    /// </summary>
    internal void UpdateNotification(Notification notification)
    {
        try
        {
            //save to db
            using (var scope = _rootServiceProvider.CreateScope())
            {
                var _notificationBL = scope.ServiceProvider.GetService<BusinessLogicServices.NotificationBL>();

                _notificationBL.UpdateNotification(notification);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError("NotificationService : Cannot update the notification, error: " + ex.Message);
        }
    }


    internal void HandleNewNotification(BaseNotification baseNotification)
    {
        // The lock makes the lookup and the add one step, so two matching alarms arriving together
        // cannot both create a notification.
        lock (lockobj) { 
            // Check in notification list (state management)

            var existingNotification = _currentNotifications.FirstOrDefault(x =>
            {
                // An open notification matches on product, alarm setting and function; closed ones
                // never match, so a new alarm after closing starts a new notification.
                return x.ProductId == baseNotification.Product.Id
                        && x.AlarmSettingId == baseNotification.AlarmSetting.Id
                        && x.FunctionId == baseNotification.FunctionId
                        && !x.IsClosed;
            });

            if (existingNotification == null)
            {
                SaveNewNotification(baseNotification);
            }
            else
            {
                // The cached object is incremented before persisting, so the cache holds the new
                // count even when UpdateNotification fails and only logs.
                existingNotification.OccurrencesNumber++;
                UpdateNotification(existingNotification);
            }
        }
    }

    internal void RemoveCacheProductNotifications(string productId)
    {
        lock (lockobj)
        {
            _logger.LogDebug("NotificationService : Remove potential notifications for the product Id : " + productId);
            // Removes open and closed cached notifications for the product alike.
            _currentNotifications.RemoveAll(notification => notification.ProductId == productId);
        }
    }

    internal void RemoveCacheAlarmSettingNotifications(int alarmSettingId)
    {
        lock (lockobj)
        {
            _logger.LogDebug($"NotificationService : Remove potential notifications for the alarm setting Id : {alarmSettingId}");
            _currentNotifications.RemoveAll(notification => notification.AlarmSettingId == alarmSettingId);
        }
    }

    #endregion

    #region Private members

    /// <summary>
    /// When not running the server, product and notification from other users can have been update.
    /// We need to merge the current list with db.
    /// Alarm setting and notification parameters could also have been changed.
    /// </summary>
    private void MergeNotificationsFromDB()
    {
        // Held for the whole reload so no handler sees the list while it is being replaced.
        lock (lockobj)
        {
            using (var scope = _rootServiceProvider.CreateScope())
            {
                var _notificationBL = scope.ServiceProvider.GetService<BusinessLogicServices.NotificationBL>();

                _currentNotifications = _notificationBL.GetAllNotifications();
            }
        }
    }
    #endregion
}
