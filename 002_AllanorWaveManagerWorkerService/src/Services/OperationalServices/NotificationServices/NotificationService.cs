/*
 * Deduplicates incoming alarms against an in-memory list of notifications loaded from the
 * database. An open notification with the same product, alarm setting and wireless interface gets
 * its occurrence count raised. Otherwise a new one is stored and, depending on the current
 * setting, shown as a popup and emailed. Deleting a product or alarm setting prunes the list and
 * broadcasts a notification-updated signal. Receiving that signal, or reconnecting the signal
 * client, reloads the list from the database. Initialize must run first, since it resolves
 * SettingBL, loads the setting and the list, and registers the signal handlers.
 */
namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.NotificationServices;

using Allanor.WaveManager.Communication.Data.InterServiceSignals;
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Operational.Notifications;
using Allanor.WaveManager.Data.Services.LaunchSettingServices;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.WorkerService.Services.BusinessLogicServices;
using System.Text.Json;

public class NotificationService : INotificationService
{
	private readonly IServiceProvider _rootServiceProvider;
	private readonly ILogger<NotificationService> _logger;
	private readonly IInterServiceSignalClient _interServiceSignalClient;
	private SettingBL _settingBL;
	private NotificationSetting _currentNotificationSetting;
	/// <summary>
	/// Replaced wholesale by each database reload rather than merged item by item.
	/// </summary>
	private List<Notification> _currentNotifications { get; set; } = [];
	/// <summary>
	/// Static, so one lock is shared by every instance; it guards the list in the handlers and in
	/// the reload.
	/// </summary>
	private static object lockobj = new();

	public int InitializationOrder => 7;

	public string Name => "NotificationService";

	public NotificationService(IServiceProvider serviceProvider, ILogger<NotificationService> logger, IInterServiceSignalClient interServiceSignalClient)
	{
		_rootServiceProvider = serviceProvider;
		_logger = logger;
		_interServiceSignalClient = interServiceSignalClient;

		// Subscribed in the constructor, but the handler uses _settingBL, which Initialize sets.
		_interServiceSignalClient.InterServiceSignalClientReConnected += OnInerServiceSignalClientReConnected;
	}

	public void Initialize()
	{
		_logger.LogDebug("NotificationService is initialized.");

		_settingBL = _rootServiceProvider.GetRequiredService<SettingBL>();

		_currentNotificationSetting = _settingBL.GetCurrentSetting<NotificationSetting>();

		MergeNotificationsFromDB();
		RegisterInterServiceSignalHandlers();
	}

	public void Start()
	{
		_logger.LogDebug("NotificationService is started.");
	}

	public void Stop()
	{
		_logger.LogDebug("NotificationService is stopped.");
	}

	internal void SaveNewNotification(BaseNotification baseNotification)
	{
		try
		{
			using var scope = _rootServiceProvider.CreateScope();
			// A fresh scope per call, so NotificationBL and its scoped dependencies are disposed
			// when the method returns.
			var notificationBl = scope.ServiceProvider.GetService<NotificationBL>();

			// New notifications start at one occurrence; the returned entity is the one cached, so
			// later matches increment this same object.
			var notification = notificationBl!.AddNotification(new Notification
			{
				AlarmType = baseNotification.AlarmSetting.Type,
				IsClosed = false,
				Description = baseNotification.GetDescription(),
				CreationDateTime_Utc = baseNotification.CreationDateTime_Utc,
				TriggerDateTime_Utc = baseNotification.TriggerDateTime_Utc,
				WirelessInterfaceId = baseNotification.WirelessInterfaceId,
				AlarmSettingId = baseNotification.AlarmSetting.Id,
				ProductId = baseNotification.Product?.Id,
				OccurrencesNumber = 1
			});

			// Cached only after AddNotification succeeds. A failed popup or email after this point
			// is logged, while the notification stays stored and cached.
			_currentNotifications.Add(notification);

			if (_currentNotificationSetting.IsDesktopNotificationEnabled)
			{
				notificationBl!.SendPopup(baseNotification);
			}

			if (_currentNotificationSetting.IsEmailNotificationEnabled)
			{
				notificationBl!.SendEmail(baseNotification.GetTitle(), baseNotification.GetDescription(), _currentNotificationSetting);
			}
		}
		catch (Exception ex)
		{
			_logger.LogError("NotificationService : Cannot save new notification, error: " + ex.Message);
		}
	}

	internal void UpdateNotification(Notification notification)
	{
		try
		{
			using var scope = _rootServiceProvider.CreateScope();
			var notificationBl = scope.ServiceProvider.GetService<NotificationBL>();

			// Persists the already mutated cached object; on failure the in-memory count stays
			// incremented.
			notificationBl!.UpdateNotification(notification);
		}
		catch (Exception ex)
		{
			_logger.LogError("NotificationService : Cannot update the notification, error: " + ex.Message);
		}
	}

	public void HandleNewNotification(BaseNotification baseNotification)
	{
		lock (lockobj)
		{
			// Closed notifications are excluded, so a recurrence after closing creates a new one.
			// Product-less alarms compare null ids and merge by setting and interface. Example: a
			// repeat alarm whose open match shows 3 occurrences becomes 4.
			var relatedNotification = _currentNotifications.FirstOrDefault(
				notication => notication.ProductId == baseNotification.Product?.Id
				&& notication.AlarmSettingId == baseNotification.AlarmSetting.Id
				&& notication.WirelessInterfaceId == baseNotification.WirelessInterfaceId
				&& notication.IsClosed == false);

			if (relatedNotification == null)
			{
				// It's a new one, we need to save it
				SaveNewNotification(baseNotification);
			}
			else
			{
				// It's an existing one, we need to update it
				relatedNotification.OccurrencesNumber += 1;
				// Repeats only update the stored count; no popup or email is sent again.
				UpdateNotification(relatedNotification);
			}
		}
	}

	public void HandleProductDeletion(string productId)
	{
		lock (lockobj)
		{
			_logger.LogDebug("NotificationService : Remove potential notifications for the product Id : " + productId);

			// Removes open and closed entries from the cache only; the database is not touched
			// here.
			_currentNotifications.RemoveAll(notification => notification.ProductId == productId);

			HandleNotificationDataChanges();
		}
	}

	public void HandleAlarmSettingDeletion(int alarmSettingId)
	{
		lock (lockobj)
		{
			_logger.LogDebug($"NotificationService : Remove potential notifications for the alarm setting Id : {alarmSettingId}");

			_currentNotifications.RemoveAll(notification => notification.AlarmSettingId == alarmSettingId);

			HandleNotificationDataChanges();
		}
	}

	internal void HandleNotificationDataChanges()
	{
		var notificationUpdatedInterServiceSignal = new NotificationUpdatedInterServiceSignal();
		var notificationUpdatedSignalMessage = new Communication.Data.InterServiceSignals.InterServiceSignalMessage
		{
			Id = notificationUpdatedInterServiceSignal.GetId(),
			Payload = JsonSerializer.Serialize(notificationUpdatedInterServiceSignal),
			AssociatedClientId = LaunchSettingService.GetClientId()
		};

		_interServiceSignalClient.SendToAll(notificationUpdatedSignalMessage);
	}

	private void MergeNotificationsFromDB()
	{
		lock (lockobj)
		{
			using var scope = _rootServiceProvider.CreateScope();
			var notificationBl = scope.ServiceProvider.GetService<NotificationBL>();

			// The database contents replace the cache under the lock, so handlers never see a
			// half-loaded list.
			_currentNotifications = notificationBl!.GetAllNotifications();
		}
	}

	#region Inter service service message handling

	public void RegisterInterServiceSignalHandlers()
	{
		_interServiceSignalClient.RegisterSignalHandler<NotificationUpdatedInterServiceSignal>(HandleNotificationUpdatedInterServiceSignal);
		_interServiceSignalClient.RegisterSignalHandler<NotificationSettingUpdatedInterServiceSignal>(HandleNotificationSettingUpdatedInterServiceSignal);
	}

	public void HandleNotificationUpdatedInterServiceSignal(string signalPayload, string associatedClientId)
	{
		// Only checks that the payload deserializes; its content is ignored and the whole list is
		// reloaded.
		var (isDeserializationSuccesfull, _, _) = signalPayload.TryDeserialize<NotificationUpdatedInterServiceSignal>();

		if (isDeserializationSuccesfull)
		{
			MergeNotificationsFromDB();
		}
	}

	public void HandleNotificationSettingUpdatedInterServiceSignal(string signalPayload, string associatedClientId)
	{
		var (isDeserializationSuccesfull, _, _) = signalPayload.TryDeserialize<NotificationSettingUpdatedInterServiceSignal>();

		if (isDeserializationSuccesfull)
		{
			// Re-reads the setting so new popup and email flags apply to the next notifications
			// saved.
			_currentNotificationSetting = _settingBL.GetCurrentSetting<NotificationSetting>();
			var notificationSettingUpdatedInterServiceSignal = new NotificationSettingUpdatedInterServiceSignal();
			var notificationSettingUpdatedSignalMessage = new Communication.Data.InterServiceSignals.InterServiceSignalMessage
			{
				Id = notificationSettingUpdatedInterServiceSignal.GetId(),
				Payload = JsonSerializer.Serialize(notificationSettingUpdatedInterServiceSignal),
				AssociatedClientId = associatedClientId
			};

			// Rebroadcast with the sender's client id rather than this process's own.
			_interServiceSignalClient.SendToAll(notificationSettingUpdatedSignalMessage);
		}
	}

	private void OnInerServiceSignalClientReConnected(object? sender, EventArgs e)
	{
		_logger.LogDebug("NotificationService : Handle inter service signal client reconnection");
		// Reloads both the setting and the list so the cached state matches the database after the
		// signal client reconnects.
		_currentNotificationSetting = _settingBL.GetCurrentSetting<NotificationSetting>();
		MergeNotificationsFromDB();
	}

	#endregion Inter service service message handling
}
