/*
 * Keeps a map from product id to the enabled alarm settings that apply to it, rebuilt from the
 * database, and a list of pending notifications, each with a time at which it becomes due. The
 * product and signal handlers look up the settings of one alarm type for a product, including
 * application-wide ones. Each handler then either adds a pending notification or removes the
 * matching one once the condition clears. A 5-second timer collects the pending notifications that
 * are due, passes them to the notification service, drops them from the list and writes an alarm
 * log entry. Initialize must run before Start, because it resolves the notification service and
 * does the first load; two separate locks guard the settings map and the pending list.
 */
using Allanor.WaveManager.Server.Models;
using Allanor.WaveManager.Server.Services.BusinessLogicServices;
using Allanor.WaveManager.Server.Services.Notifications;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;

namespace Allanor.WaveManager.Server.Services.OperationalServices
{
    /// <summary>
    /// Registered as an operational service; the static timer and the static lock objects are
    /// shared by every instance of this class.
    /// </summary>
    public class AlarmService : IOperationalService
    {
        #region Private properties
        /// <summary>
        /// Used to create a short-lived scope for each call to a business-logic service
        /// (AlarmSettingBL, GroupBL, WmlogBL).
        /// </summary>
        private readonly IServiceProvider _rootServiceProvider;
        private readonly ILogger<AlarmService> _logger;
        /// <summary>
        /// Set in Initialize; it must be assigned before the timer triggers any notification.
        /// </summary>
        private NotificationService _notificationService = null!;
        /// <summary>
        /// The key is a product id, or ApplicationAlarmSettingKey for settings with neither a
        /// product nor a group. Group settings are expanded into each member product's list, so one
        /// AlarmSetting object can appear under several keys. Read and written only under
        /// AlarmSettingLockObject.
        /// </summary>
        private Dictionary<string, List<AlarmSetting>> _productId2AlarmSettings { get; set; } = new Dictionary<string, List<AlarmSetting>>();
        /// <summary>
        /// Notifications waiting for their trigger time; guarded by
        /// PotentialNotificationLockObject. Entries leave when triggered, when their condition
        /// clears, when their product is removed, or when the settings are reloaded.
        /// </summary>
        private List<BaseNotification> _potentialNotifications { get; set; } = new List<BaseNotification>();
        #endregion Private properties

        #region Constructor
        public AlarmService(IServiceProvider serviceProvider, ILogger<AlarmService> logger)
        {
            _rootServiceProvider = serviceProvider;
            _logger = logger;
        }
        #endregion Constructor

        #region Public static properties
        /// <summary>
        /// Start creates it only when it is null, and Stop disposes it and resets it to null, so a
        /// Stop followed by a Start creates a fresh timer.
        /// </summary>
        public static Timer _alarmTimer = null!;
        #endregion Public static properties

        #region Private static properties
        /// <summary>
        /// Reserved map key for application-wide settings, which GetProductAlarmSettings adds to
        /// the result for every product.
        /// </summary>
        private static string ApplicationAlarmSettingKey = "ApplicationAlarmSetting";
        /// <summary>
        /// The settings map and the pending list have separate locks, so a timer tick only waits on
        /// the pending list while a settings reload is running.
        /// </summary>
        private static object AlarmSettingLockObject = new object();
        private static object PotentialNotificationLockObject = new object();
        #endregion Private static properties

        #region IOperationalService
        /// <summary>
        /// Runs fourth among the operational services.
        /// </summary>
        public int InitializationOrder => 4;

        public string Name => "AlarmService";

        public void Initialize()
        {
            _logger.LogDebug("AlarmService is initialized.");
            _notificationService = _rootServiceProvider.GetRequiredService<NotificationService>();
            // First load of the settings; Start relies on this having run.
            MergeAlarmSettingsFromDB();
        }

        public void Start()
        {
            _logger.LogDebug("AlarmService is started.");
            if (_alarmTimer == null)
            {
                // A due time of 0 runs the first check at once, then every 5000 ms. The callback
                // runs on a thread-pool thread, alongside the state-change handlers, which is why
                // every access to shared state is locked.
                _alarmTimer = new Timer(CheckPotentialNotifications, null, 0, 5000);
            }
        }

        public void Stop()
        {
            _logger.LogDebug("AlarmService is stopped.");
            _alarmTimer.Dispose();
            _alarmTimer = null!;
        }
        #endregion IOperationalService

        #region EventMethodHandler : Called in response of firing event

        /// <summary>
        /// Any change to the alarm settings triggers a full rebuild, which also discards every
        /// pending notification.
        /// </summary>
        internal void HandleAlarmSettingListChanges()
        {
            _logger.LogDebug($"AlarmService : Alarm setting List Updated.");
            MergeAlarmSettingsFromDB();
        }

        /// <summary>
        /// Group membership decides which products a group setting applies to, so a group change
        /// needs the same full rebuild.
        /// </summary>
        internal void HandleGroupListChanges()
        {
            _logger.LogDebug($"AlarmService : Group List Updated.");
            MergeAlarmSettingsFromDB();
        }

        /// <summary>
        /// Timer callback. It copies the due entries under the lock and handles them afterwards.
        /// Example: an entry created at minute 0 with TriggeredIn_M = 5 has a trigger time of
        /// minute 5; the first tick after that sends it, so the alarm may arrive up to about 5
        /// seconds late.
        /// </summary>
        private void CheckPotentialNotifications(object? state)
        {
            List<BaseNotification> trigerredNotifications = new List<BaseNotification>();
            lock (PotentialNotificationLockObject)
            {
                _potentialNotifications.ForEach(potentialNotification =>
                {
                    // Strictly earlier than now, so an entry is never sent on a tick at exactly
                    // its trigger time.
                    if (potentialNotification.TriggerDateTime_Utc < DateTime.UtcNow)
                    {
                        // Trigger notification
                        //
                        trigerredNotifications.Add(potentialNotification);
                    }
                });
            }
            // Call in a manner to have to object lock to send notification
            //
            if (trigerredNotifications.Any())
            {
                // Runs after the lock is released, so notification delivery and database logging
                // do not block handlers that add or remove pending entries.
                HandleTiggeredNotifications(trigerredNotifications);
            }
        }

        /// <summary>
        /// For each due entry: send it to the notification service, remove it from the pending
        /// list, then record an ALARM log whose creation time is the trigger time, not the send
        /// time.
        /// </summary>
        private void HandleTiggeredNotifications(List<BaseNotification> trigerredNotifications)
        {
            trigerredNotifications.ForEach(potentialNotification =>
            {
                _logger.LogDebug($"AlarmService : Potential alarm triggerred for Product Id {potentialNotification.Product.Id} &&" +
                        $" Alarm setting Id {potentialNotification.AlarmSetting.Id} &&" +
                        $"Function Id {potentialNotification.FunctionId}");
                _notificationService.HandleNewNotification(potentialNotification);
                // Removal matches by product id, alarm setting id and function id. Any entry with
                // the same key that a handler re-added after the tick copied the list is removed
                // too.
                RemovePotentialNotification(potentialNotification);
                // A failure while writing the log is caught and logged inside
                // AddNotificationWmlog, so the loop carries on with the next notification.
                AddNotificationWmlog(new Wmlog
                {
                    ProductId = potentialNotification.Product.Id,
                    Description = $"New alarm triggered: " +
                    $"UniqueID : {potentialNotification.Product.Id}, " +
                    $"Alarm type : {potentialNotification.AlarmSetting.Type.GetDescription()}",
                    CreationDateTime_Utc = potentialNotification.TriggerDateTime_Utc,
                    Item = ELogItem.ALARM_STATUS,
                    Type = ELogType.ALARM
                });                
            });
        }
        #endregion EventMethodHandler : Called in response of firing event

        #region MergeAlarmSettingsFromDB

        /// <summary>
        /// Clears the pending list first, so every countdown in progress is lost and restarts only
        /// when a handler sees the condition again. The two locks are taken one after the other,
        /// never nested. Each setting is filed by precedence: a product id wins, then a group id,
        /// otherwise it is application-wide.
        /// </summary>
        private void MergeAlarmSettingsFromDB()
        {
            lock (PotentialNotificationLockObject)
            {
                _potentialNotifications.Clear();
            }
            lock (AlarmSettingLockObject)
            {
                _productId2AlarmSettings.Clear();
                using (var scope = _rootServiceProvider.CreateScope())
                {
                    var alarmSettingBL = scope.ServiceProvider.GetService<AlarmSettingBL>();
                    // GetService returns null for an unregistered service; the null-forgiving
                    // operator assumes AlarmSettingBL is registered.
                    var alarmSettings = alarmSettingBL!.GetEnabledAlarmSettings();
                    alarmSettings.ForEach(alarmSetting =>
                    {
                        // A setting that has both a product id and a group id is filed only under
                        // that product; its group is ignored.
                        if (!string.IsNullOrEmpty(alarmSetting.ProductId))
                        {
                            MergeProductAlarmSettingFromDB(alarmSetting.ProductId, alarmSetting);
                            return;
                        }
                        if (alarmSetting.GroupId.HasValue)
                        {
                            MergeGroupAlarmSettingFromDB(alarmSetting);
                            return;
                        }
                        // At the end
                        //
                        MergeApplicationAlarmSettingFromDB(alarmSetting);
                    });
                }
            }
        }

        /// <summary>
        /// Called only from the merge path, while AlarmSettingLockObject is held. It appends
        /// without checking for duplicates, so a setting reached twice for the same product is
        /// stored twice.
        /// </summary>
        private void MergeProductAlarmSettingFromDB(string productId, AlarmSetting alarmSetting)
        {
            if (_productId2AlarmSettings.ContainsKey(productId))
            {
                var productAlarmSettinngs = _productId2AlarmSettings[productId];
                productAlarmSettinngs.Add(alarmSetting);
            }
            else
            {
                var productAlarmSettings = new List<AlarmSetting>();
                productAlarmSettings.Add(alarmSetting);
                _productId2AlarmSettings[productId] = productAlarmSettings;
            }
        }

        /// <summary>
        /// Collects the ids of the products placed directly in the group and in every recursive
        /// child group, then files the setting under each of them. An unknown group id leaves the
        /// list empty, so nothing is merged. Uses its own scope, nested inside the caller's scope.
        /// </summary>
        private void MergeGroupAlarmSettingFromDB(AlarmSetting alarmSetting)
        {
            using (var scope = _rootServiceProvider.CreateScope())
            {
                List<string> concernedProductIds = new List<string>();
                var groupgBL = scope.ServiceProvider.GetService<GroupBL>();
                var groupId = alarmSetting.GroupId!.Value;
                var group = groupgBL!.GetGroup(groupId);
                // Ignore invalid group Id
                if (group is not null)
                {
                    // A product listed both in the group and in a child group is added twice here
                    // and therefore gets the setting twice.
                    concernedProductIds.AddRange(groupgBL.GetGroupedProductIds(groupId));
                    var groupchilds = groupgBL.GetRecursiveGroupChilds(groupId);
                    groupchilds.ForEach(groupChild =>
                    {
                        concernedProductIds.AddRange(groupgBL.GetGroupedProductIds(groupChild.Id));
                    });
                }
                // Parse concerned Product ids
                //
                concernedProductIds.ForEach(productId =>
                {
                    MergeProductAlarmSettingFromDB(productId, alarmSetting);
                });
            }
        }

        /// <summary>
        /// Works like the product merge, but under the fixed application key.
        /// </summary>
        private void MergeApplicationAlarmSettingFromDB( AlarmSetting alarmSetting)
        {
            if (_productId2AlarmSettings.ContainsKey(ApplicationAlarmSettingKey))
            {
                var productAlarmSettinngs = _productId2AlarmSettings[ApplicationAlarmSettingKey];
                productAlarmSettinngs.Add(alarmSetting);
            }
            else
            {
                var productAlarmSettings = new List<AlarmSetting>();
                productAlarmSettings.Add(alarmSetting);
                _productId2AlarmSettings[ApplicationAlarmSettingKey] = productAlarmSettings;
            }
        }
        #endregion MergeAlarmSettingsFromDB

        #region Methods Invoked By In Relation With Notifications Service

        #region Product Creation

        /// <summary>
        /// The trigger time is now, so the next tick, within about 5 seconds, sends the
        /// notification.
        /// </summary>
        internal void HandleNewProductChanges(Product product)
        {
            var addNewProductAlarmSettings = GetProductAlarmSettings(product.Id, EAlarmType.NEW_PRODUCT);
            addNewProductAlarmSettings.ForEach(productAlarmSetting =>
            {
                var notification = new NewProductNotification
                {
                    Product = product,
                    AlarmSetting = productAlarmSetting,
                    CreationDateTime_Utc = DateTime.UtcNow,
                    TriggerDateTime_Utc = DateTime.UtcNow
                };
                AddPotentialNotification(notification);
            });
        }
        #endregion Product Creation

        #region Product reachability State Change
        /// <summary>
        /// A detected product clears its pending reachability entry. An undetected product
        /// schedules one TriggeredIn_M minutes ahead, with null meaning 0. Example: with
        /// TriggeredIn_M = 15, a product lost at t is due at t+15 min; if it is detected again
        /// before then, the entry is removed and no alarm is sent.
        /// </summary>
        internal void HandleProductReachabilityChanges(Product product)
        {
            var addProductReachabilityAlarmSettings = GetProductAlarmSettings(product.Id, EAlarmType.NOT_REACHABLE_PERIOD);
            addProductReachabilityAlarmSettings.ForEach(productAlarmSetting =>
            {
                if (product.IsDetected)
                {
                    RemovePotentialNotification(product.Id, productAlarmSetting.Id);
                }
                else
                {
                    // A repeated unreachable report builds a new object with a later trigger time.
                    // Whether it is added depends on how BaseNotification defines equality for the
                    // Contains check in AddPotentialNotification.
                    var notification = new NotReachableNotification
                    {
                        Product = product,
                        AlarmSetting = productAlarmSetting,
                        CreationDateTime_Utc = DateTime.UtcNow,
                        TriggerDateTime_Utc = DateTime.UtcNow.AddMinutes(productAlarmSetting.TriggeredIn_M ?? 0)
                    };
                    AddPotentialNotification(notification);
                }
            });
        }
        #endregion Product reachability State Change
        #region Product Configuration State Change
        /// <summary>
        /// Configuration change alarms have no delay and are not removed by any later state.
        /// </summary>
        internal void HandleProductConfigurationChanges(Product product)
        {
            var configurationAlarmSettings = GetProductAlarmSettings(product.Id, EAlarmType.CONFIGURATION_CHANGE);
            configurationAlarmSettings.ForEach(productAlarmSetting =>
            {
                var notification = new ConfigurationChangeNotification
                {
                    Product = product,
                    AlarmSetting = productAlarmSetting,
                    CreationDateTime_Utc = DateTime.UtcNow,
                    TriggerDateTime_Utc = DateTime.UtcNow,
                };
                AddPotentialNotification(notification);
            });
        }
        #endregion Product Configuration State Change

        #region Product FirmwareState Change
        /// <summary>
        /// Same pattern as configuration changes, but for the FIRMWARE_CHANGE settings.
        /// </summary>
        internal void HandleProductFirmwareChanges(Product product)
        {
            var configurationAlarmSettings = GetProductAlarmSettings(product.Id, EAlarmType.FIRMWARE_CHANGE);
            configurationAlarmSettings.ForEach(productAlarmSetting =>
            {
                var notification = new FirmwareChangeNotification
                {
                    Product = product,
                    AlarmSetting = productAlarmSetting,
                    CreationDateTime_Utc = DateTime.UtcNow,
                    TriggerDateTime_Utc = DateTime.UtcNow,
                };
                AddPotentialNotification(notification);
            });
        }
        #endregion Product FirmwareState Change

        #region Function Signal Change
        /// <summary>
        /// Each signal update is checked against both the low and the high thresholds; they use
        /// different alarm types, so they do not clear each other.
        /// </summary>
        internal void HandleFunctionSignalChanges(Product product, Function function)
        {
            HandleLowThresholdNotifications(product, function);
            HandleHighThresholdNotifications(product, function);
        }
        /// <summary>
        /// A signal at or above the threshold clears the pending entry; a signal below it schedules
        /// one. Example: threshold -80 dBm, signal -85 makes an entry pending; a later reading of
        /// -80 equals the threshold and clears it. Entries are keyed by function id, so each
        /// function of a product is tracked separately.
        /// </summary>
        private void HandleLowThresholdNotifications(Product product, Function function)
        {
            var lowThresholdAlarmSettings = GetProductAlarmSettings(product.Id, EAlarmType.LOW_THRESHOLD);
            lowThresholdAlarmSettings.ForEach(productAlarmSetting =>
            {
                if (function.Signal_dBm >= productAlarmSetting.ThresholdValue_dBm)
                {
                    RemovePotentialNotification(product.Id, productAlarmSetting.Id, function.Id);
                }
                else
                {
                    var notification = new LowThresholdNotification
                    {
                        Product = product,
                        AlarmSetting = productAlarmSetting,
                        FunctionId = function.Id,
                        CreationDateTime_Utc = DateTime.UtcNow,
                        TriggerDateTime_Utc = DateTime.UtcNow.AddMinutes(productAlarmSetting.TriggeredIn_M ?? 0),
                    };
                    AddPotentialNotification(notification);
                }
            });
        }
        /// <summary>
        /// Mirror of the low check: a signal at or below the threshold clears the entry, and a
        /// signal above it schedules one after TriggeredIn_M minutes.
        /// </summary>
        private void HandleHighThresholdNotifications(Product product, Function function)
        {
            var highThresholdAlarmSettings = GetProductAlarmSettings(product.Id, EAlarmType.HIGH_THRESHOLD);
            highThresholdAlarmSettings.ForEach(productAlarmSetting =>
            {
                if (function.Signal_dBm <= productAlarmSetting.ThresholdValue_dBm)
                {
                    RemovePotentialNotification(product.Id, productAlarmSetting.Id, function.Id);
                }
                else
                {
                    var notification = new HighThresholdNotification
                    {
                        Product = product,
                        AlarmSetting = productAlarmSetting,
                        FunctionId = function.Id,
                        CreationDateTime_Utc = DateTime.UtcNow,
                        TriggerDateTime_Utc = DateTime.UtcNow.AddMinutes(productAlarmSetting.TriggeredIn_M ?? 0),
                    };
                    AddPotentialNotification(notification);
                }
            });
        }
        #endregion Function Signal Change

        #region Product TelemetryState Change
        /// <summary>
        /// An active telemetry session clears the pending TELEMETRY_DOWN entry; an inactive one
        /// schedules it after TriggeredIn_M minutes, with null meaning 0.
        /// </summary>
        internal void HandleProductTelemetryStateChanges(Product product)
        {
            var telemetryDownAlarmSettings = GetProductAlarmSettings(product.Id, EAlarmType.TELEMETRY_DOWN);
            telemetryDownAlarmSettings.ForEach(productAlarmSetting =>
            {
                if (product.IsTelemetrySessionActive)
                {
                    RemovePotentialNotification(product.Id, productAlarmSetting.Id);
                }
                else
                {
                    var notification = new TelemetryDownNotification
                    {
                        Product = product,
                        AlarmSetting = productAlarmSetting,
                        CreationDateTime_Utc = DateTime.UtcNow,
                        TriggerDateTime_Utc = DateTime.UtcNow.AddMinutes(productAlarmSetting.TriggeredIn_M ?? 0),
                    };
                    AddPotentialNotification(notification);
                }
            });
        }
        #endregion Product TelemetryState Change

        #region Product Deletion
        /// <summary>
        /// Drops every pending entry for the product, whatever its setting or function. Only when
        /// the product has its own key in the map does it call AlarmSettingBL for that id and
        /// remove the key. Products covered only by application settings skip the database call.
        /// </summary>
        internal void RemoveProductAlarmSettings(string productId)
        {
            lock (PotentialNotificationLockObject)
            {
                _logger.LogDebug("AlarmService : Remove potential notifications for the product Id : " + productId);
                _potentialNotifications.RemoveAll(potentialNotification =>
                {
                    return potentialNotification.Product.Id == productId;
                });
            }
            lock (AlarmSettingLockObject)
            {
                _logger.LogDebug("AlarmService : Remove Alarm settings for the product Id : " + productId);
                if (_productId2AlarmSettings.ContainsKey(productId))
                {
                    using (var scope = _rootServiceProvider.CreateScope())
                    {
                        var alarmSettingBL = scope.ServiceProvider.GetService<AlarmSettingBL>();
                        alarmSettingBL!.RemoveProductAlarmSettings(productId);
                    }
                    _productId2AlarmSettings.Remove(productId);
                }
            }
        }
        #endregion Product Deletion
        #endregion Methods Invoked By In Relation With Product State Changes

        #region Notifications as wmlogs
        /// <summary>
        /// Duplicates are skipped by List.Contains, which uses BaseNotification's equality. The log
        /// line is written even when the entry is already present.
        /// </summary>
        internal void AddPotentialNotification(BaseNotification baseNotification)
        {
            lock (PotentialNotificationLockObject)
            {
                _logger.LogDebug($"AlarmService : Add potential notification for the product Id : {baseNotification.Product.Id} &&" +
                    $" alarm setting Id : {baseNotification.AlarmSetting.Id} &&" +
                    $" function Id : {baseNotification.FunctionId}");
                if (!_potentialNotifications.Contains(baseNotification))
                {
                    _potentialNotifications.Add(baseNotification);
                }
            }
        }
        /// <summary>
        /// Removes by key rather than by reference, so every pending entry with the same product,
        /// setting and function is removed.
        /// </summary>
        private void RemovePotentialNotification(BaseNotification baseNotification)
        {
            RemovePotentialNotification(baseNotification.Product.Id, baseNotification.AlarmSetting.Id, baseNotification.FunctionId);
        }

        /// <summary>
        /// Exceptions are logged and swallowed so that the trigger loop in
        /// HandleTiggeredNotifications keeps going.
        /// </summary>
        private void AddNotificationWmlog(Wmlog wmlog)
        {
            try
            {
                using (var scope = _rootServiceProvider.CreateScope())
                {
                    var wmlogBL = scope.ServiceProvider.GetService<WmlogBL>();
                    wmlogBL!.AddWmlog(wmlog);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("AlarmService : Cannot save new notification wmlog error: " + ex.Message);
            }
        }

        /// <summary>
        /// A null functionId matches only entries whose FunctionId is also null. Product-level
        /// alarms (reachability, telemetry) and per-function threshold alarms therefore never
        /// remove each other.
        /// </summary>
        internal void RemovePotentialNotification(string productId, int alarmSettingId, int? functionId = null)
        {
            lock (PotentialNotificationLockObject)
            {
                _logger.LogDebug($"AlarmService : Remove potential notifications for the product Id : {productId} && " +
                    $"alarm setting Id : {alarmSettingId} && " +
                    $"function Id : {functionId}");
                _potentialNotifications.RemoveAll(potentialNotification =>
                {
                    return potentialNotification.Product.Id == productId && potentialNotification.AlarmSetting.Id == alarmSettingId && potentialNotification.FunctionId == functionId;
                });
            }
        }
        #endregion Notifications as wmlogs
        #region Private methods
        /// <summary>
        /// Returns a new list built under the lock: the product's own settings (group-expanded ones
        /// included) first, then the application-wide ones, filtered by type. Callers iterate it
        /// without the lock, but the AlarmSetting objects are still shared with the map. A product
        /// with no key gets only the application settings; if neither key exists, the list is empty
        /// and the handler does nothing.
        /// </summary>
        private List<AlarmSetting> GetProductAlarmSettings(string productId, EAlarmType alarmType)
        {
            List<AlarmSetting> productAlarmSettings;
            lock (AlarmSettingLockObject)
            {
                productAlarmSettings = new List<AlarmSetting>();
                // Parse productId Parameters
                if (_productId2AlarmSettings.ContainsKey(productId))
                {
                    _productId2AlarmSettings[productId].ForEach(alarmSetting =>
                    {
                        if (alarmSetting.Type == alarmType) productAlarmSettings.Add(alarmSetting);
                    });
                }
                // Parse Application Parameters
                if (_productId2AlarmSettings.ContainsKey(ApplicationAlarmSettingKey))
                {
                    var applicationAlarmSetting = _productId2AlarmSettings[ApplicationAlarmSettingKey];
                    applicationAlarmSetting.ForEach(alarmSetting =>
                    {
                        if (alarmSetting.Type == alarmType) productAlarmSettings.Add(alarmSetting);
                    });

                }
                return productAlarmSettings;
            }
        }
        #endregion Private methods
    }
}
