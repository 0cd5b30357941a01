/*
 * Turns product, license and wireless events into pending alarm notifications and fires them once
 * their trigger time passes. Enabled alarm settings are read from the database into a cache keyed
 * by product id, and settings without a product or group go under one application-wide key. Each
 * Handle method looks up the settings of one alarm type and adds or removes pending notifications.
 * A five-second timer moves due notifications to the notification service and writes a log entry.
 * Initialize must run before Start, and the cache is rebuilt whenever another service signals a
 * settings change or the signal client reconnects.
 */
using Allanor.WaveManager.Communication.Data.InterServiceSignals;
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Operational.Notifications;
using Allanor.WaveManager.Data.Services.LaunchSettingServices;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.WorkerService.Services.BusinessLogicServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.NotificationServices;
using System.Text.Json;
using System.Timers;


namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.AlarmServices
{
    /// <summary>
    /// Holds two shared collections, the settings cache and the pending list, each guarded by its
    /// own lock. They are touched both by event callers and by the timer thread.
    /// </summary>
    public class AlarmService : IAlarmService, IOperationalService, IInterServiceSignalListener
    {

        private readonly IServiceProvider _rootServiceProvider;
        private readonly IInterServiceSignalClient _interServiceSignalClient;
        private readonly ILogger<AlarmService> _logger;

        /// <summary>
        /// Resolved in Initialize rather than in the constructor, so it is null until Initialize
        /// has run.
        /// </summary>
        private INotificationService? _notificationService;

        /// <summary>
        ///  Dict product Id to its AlarmSettings 
        /// </summary>
        private Dictionary<string, List<AlarmSetting>> _productId2AlarmSettings { get; set; } = new Dictionary<string, List<AlarmSetting>>();

        /// <summary>
        /// Notifications waiting for their TriggerDateTime_Utc. They leave this list when they
        /// fire, when their condition clears, or when the cache is rebuilt.
        /// </summary>
        private List<BaseNotification> _potentialNotifications { get; set; } = new List<BaseNotification>();

        /// <summary>
        /// Read only when Start creates the timer, so changing it later has no effect on a running
        /// timer.
        /// </summary>
        public static int NOTIFICATION_CHECK_INTERVALL_MS = 5 * 1000;
        /// <summary>
        /// Dictionary key for settings that have neither a ProductId nor a GroupId. Lookups in
        /// GetProductAlarmSettings and GetApplicationAlarmSettings read this key on every call.
        /// </summary>
        private static string ApplicationAlarmSettingKey = "ApplicationAlarmSetting";

        /// <summary>
        /// The locks are static, so they are shared across all instances, while the collections
        /// they guard belong to each instance. MergeAlarmSettingsFromDB takes the settings lock
        /// before the potential-notification lock.
        /// </summary>
        private static object AlarmSettingLockObject = new object();
        private static object PotentialNotificationLockObject = new object();
        private System.Timers.Timer? _alarmTimer;

        public AlarmService(IServiceProvider serviceProvider, ILogger<AlarmService> logger, IInterServiceSignalClient interServiceSignalClient)
        {
            _rootServiceProvider = serviceProvider;
            _logger = logger;
            _interServiceSignalClient = interServiceSignalClient;
            // Subscribes in the constructor, so a reconnection reloads settings even before
            // Initialize has run.
            _interServiceSignalClient.InterServiceSignalClientReConnected += OnInerServiceSignalClientReConnected;
        }



        /// <summary>
        /// Position of this service in the operational start-up sequence. It is used together with
        /// Name by whatever orders and reports the IOperationalService instances.
        /// </summary>
        public int InitializationOrder => 6;

        public string Name => "AlarmService";

        public void Initialize()
        {
            _logger.LogDebug("AlarmService is initialized.");
            // Must come before Start, because the timer callback dereferences _notificationService
            // with the null-forgiving operator.
            _notificationService = _rootServiceProvider.GetRequiredService<INotificationService>();
            // Loads the cache before handlers are registered, so the first signal-driven reload
            // replaces an already populated cache.
            MergeAlarmSettingsFromDB();
            RegisterInterServiceSignalHandlers();
        }
        public void Start()
        {
            _logger.LogDebug("AlarmService is started.");
            // Calling Start again while the timer exists does nothing. After Stop has set the
            // timer to null, a later Start builds a fresh one.
            if (_alarmTimer == null)
            {
                _alarmTimer = new System.Timers.Timer(NOTIFICATION_CHECK_INTERVALL_MS);
                _alarmTimer.Elapsed += CheckPotentialNotifications;
                // AutoReset repeats the check every interval. Elapsed runs on a thread-pool
                // thread, which is why every access to the shared collections takes a lock.
                _alarmTimer.AutoReset = true;
                _alarmTimer.Enabled = true;
            }
        }

        public void Stop()
        {
            _logger.LogDebug("AlarmService is stopped.");
            _alarmTimer?.Stop();
            _alarmTimer?.Dispose();
            // Set to null so that a later Start creates a new timer instead of reusing a disposed
            // one.
            _alarmTimer = null;
        }

        private void CheckPotentialNotifications(object? source, ElapsedEventArgs e)
        {
            // Due items are copied out under the lock and handled after it is released. The
            // notification service and the database log are therefore never called while the
            // pending list is locked.
            List<BaseNotification> triggeredNotifications = new List<BaseNotification>();
            lock (PotentialNotificationLockObject)
            {
                _potentialNotifications.ForEach(potentialNotification =>
                {
                    // The comparison is strict and runs only every five seconds. A notification
                    // created with TriggerDateTime_Utc equal to the creation time fires on the
                    // next tick, up to about five seconds later.
                    if (potentialNotification.TriggerDateTime_Utc < DateTime.UtcNow)
                    {
                        triggeredNotifications.Add(potentialNotification);
                    }
                });

            }
            if (triggeredNotifications.Any())
            {
                HandleTiggeredNotifications(triggeredNotifications);
            }
        }

        private void HandleTiggeredNotifications(List<BaseNotification> trigerredNotifications)
        {
            // For each fired notification: pass it to the notification service, drop the matching
            // pending entries, then persist a log entry.
            trigerredNotifications.ForEach(potentialNotification =>
            {
                _logger.LogDebug($"AlarmService : Potential alarm triggerred for Product Id {potentialNotification.Product?.Id} && " +
                        $"Alarm setting Id {potentialNotification.AlarmSetting.Id} && " +
                        $"Wireless Interface Id {potentialNotification.WirelessInterfaceId}");
                _notificationService!.HandleNewNotification(potentialNotification);
                // Removes every pending entry with the same product, alarm setting and wireless
                // interface, not only this instance. A duplicate queued for the same key will not
                // fire again on a later tick.
                RemovePotentialNotification(potentialNotification);
                // Notifications without a product, such as license-duration alarms, are sent to
                // the notification service but get no log entry.
                if (potentialNotification.Product is not null)
                {
                    AddNotificationWmlog(new Wmlog
                    {
                        ProductId = potentialNotification.Product.Id ?? string.Empty,
                        Description = $"New alarm triggered: " +
                                                $"UniqueID : {potentialNotification.Product.Id}, " +
                                                $"Alarm type : {potentialNotification.AlarmSetting.Type.GetDescription()}",
                        CreationDateTime_Utc = potentialNotification.TriggerDateTime_Utc,
                        Item = ELogItem.Notification,
                        Type = ELogType.Alarm
                    });
                }

            });

        }

        /// <summary>
        /// Merge the DB setting wih the current cached setting
        /// </summary>
        private void MergeAlarmSettingsFromDB()
        {
            // Holds the settings lock for the whole rebuild, so lookups block until the new cache
            // is complete. Clearing pending notifications drops delayed alarms; they return only
            // when the next matching state-change event arrives.
            lock (AlarmSettingLockObject)
            {
                lock (PotentialNotificationLockObject)
                {
                    _potentialNotifications.Clear();
                }
                _productId2AlarmSettings.Clear();

                using var scope = _rootServiceProvider.CreateScope();
                var settingBL = scope.ServiceProvider.GetService<SettingBL>();
                // Only enabled settings are cached, so disabling a setting in the database removes
                // it from the cache at the next reload.
                var allEnabledAlarmSettings = settingBL!.GetFilteredSettings<AlarmSetting>(alarmSetting => alarmSetting.IsEnabled).ToList();
                allEnabledAlarmSettings.ForEach(alarmSetting =>
                {
                    // Precedence: a ProductId wins over a GroupId. A setting with neither becomes
                    // application-wide.
                    if (!string.IsNullOrEmpty(alarmSetting.ProductId))
                    {
                        MergeProductAlarmSettingFromDB(alarmSetting.ProductId, alarmSetting);
                    }
                    else if (alarmSetting.GroupId.HasValue)
                    {
                        MergeGroupAlarmSettingFromDB(alarmSetting);
                    }
                    else
                    {
                        MergeApplicationAlarmSettingFromDB(alarmSetting);
                    }
                });
            }
        }

        /// <summary>
        /// Appends to the product's list, creating the list on first use. The same setting can be
        /// appended to several products when a group contains them.
        /// </summary>
        private void MergeProductAlarmSettingFromDB(string productId, AlarmSetting alarmSetting)
        {
            if (_productId2AlarmSettings.ContainsKey(productId))
            {
                var productAlarmSettings = _productId2AlarmSettings[productId];
                productAlarmSettings.Add(alarmSetting);
            }
            else
            {
                var productAlarmSettings = new List<AlarmSetting>();
                productAlarmSettings.Add(alarmSetting);
                _productId2AlarmSettings[productId] = productAlarmSettings;
            }
        }
        private void MergeGroupAlarmSettingFromDB(AlarmSetting alarmSetting)
        {
            using var scope = _rootServiceProvider.CreateScope();
            List<string> groupProductIds = new List<string>();
            GroupBL? groupBL = scope.ServiceProvider.GetService<GroupBL>();

            // GroupId is known to have a value here, because this method is reached only when
            // HasValue was true.
            int groupId = alarmSetting.GroupId!.GetValueOrDefault();
            Group? group = groupBL!.GetGroup(groupId);
            // An unknown group id leaves groupProductIds empty, so the setting is silently not
            // cached for any product. Known groups expand recursively to the product ids of nested
            // groups.
            if (group is not null)
            {
                groupProductIds.AddRange(groupBL.GetRecursiveGroupedProductIds(groupId));
            }
            groupProductIds.ForEach(productId =>
            {
                MergeProductAlarmSettingFromDB(productId, alarmSetting);
            });
        }

        /// <summary>
        /// Same append-or-create logic as MergeProductAlarmSettingFromDB, but under the fixed
        /// application key.
        /// </summary>
        private void MergeApplicationAlarmSettingFromDB(AlarmSetting alarmSetting)
        {
            if (_productId2AlarmSettings.ContainsKey(ApplicationAlarmSettingKey))
            {
                var productAlarmSettings = _productId2AlarmSettings[ApplicationAlarmSettingKey];
                productAlarmSettings.Add(alarmSetting);
            }
            else
            {
                var productAlarmSettings = new List<AlarmSetting>();
                productAlarmSettings.Add(alarmSetting);
                _productId2AlarmSettings[ApplicationAlarmSettingKey] = productAlarmSettings;
            }
        }

        /// <summary>
        /// Handle product/parent reachability state change
        /// When the current state is # then behavior
        /// False -> Trigger a notification then view it is not reachable
        /// True -> Remove notification when the state is reachable
        /// </summary>
        public void HandleProductReachabilityChanges(Product product)
        {
            // Product-specific and application-wide NotReachable settings are both returned, and
            // each one is handled independently.
            List<AlarmSetting> productAlarmSettings = GetProductAlarmSettings(product.Id, EAlarmType.NotReachable);
            productAlarmSettings.ForEach(productAlarmSetting =>
            {
                if (product.CurrentStatus.IsReachable == true)
                {
                    // Passes no wireless interface id, so only entries whose WirelessInterfaceId
                    // is null are removed. This leaves signal alarms for the product untouched.
                    this.RemovePotentialNotification(product.Id, productAlarmSetting.Id);
                }
                else
                {
                    NotReachableNotification notReachableNotification = new NotReachableNotification
                    {
                        Product = product,
                        AlarmSetting = productAlarmSetting,
                        CreationDateTime_Utc = DateTime.UtcNow,
                        TriggerDateTime_Utc = DateTime.UtcNow.AddMinutes(productAlarmSetting.TriggeredIn_M ?? 0)
                    };
                    // Whether a repeated unreachable report adds a second entry depends on
                    // BaseNotification's equality, because AddPotentialNotification filters with
                    // List.Contains.
                    this.AddPotentialNotification(notReachableNotification);
                }
            });
        }

        public void HandleProductConfigurationChanges(Product product)
        {
            List<AlarmSetting> productAlarmSettings = GetProductAlarmSettings(product.Id, EAlarmType.ConfigurationChange);
            productAlarmSettings.ForEach(productAlarmSetting =>
            {

                // Fires on the next timer tick with no condition check; every call queues a
                // notification per matching setting.
                ConfigurationChangeNotification configurationChangeNotification = new ConfigurationChangeNotification()
                {
                    Product = product,
                    AlarmSetting = productAlarmSetting,
                    CreationDateTime_Utc = DateTime.UtcNow,
                    TriggerDateTime_Utc = DateTime.UtcNow
                };
                this.AddPotentialNotification(configurationChangeNotification);
            });
        }

        /// <summary>
        /// handle product/parent wirelessInterface signal threshold changes
        /// Low signal :  Trigger a notification when the value &lt; threshold
        /// High signal :  Trigger a notification when the value &gt; threshold
        /// </summary>
        public void HandleWirelessInterfaceSignalChanges(Product product, WirelessInterface wirelessInterface)
        {
            // Both directions are evaluated on every signal report, so one report can clear a low
            // alarm and queue a high alarm.
            HandleLowSignalThresholdNotifications(product, wirelessInterface);
            HandleHighSignalThresholdNotifications(product, wirelessInterface);
        }

        private void HandleLowSignalThresholdNotifications(Product product, WirelessInterface wirelessInterface)
        {
            List<AlarmSetting> productAlarmSettings = GetProductAlarmSettings(product.Id, EAlarmType.LowSignalThreshold);
            productAlarmSettings.ForEach(productAlarmSetting =>
            {
                // Values at or above the threshold clear the pending low alarm for this interface.
                // For example, with threshold -80 a signal of -85 queues an alarm and -75 clears
                // it. ThresholdValue is nullable, so a null threshold makes the comparison false
                // and queues a notification.
                if (wirelessInterface.CurrentStatus.Signal_dBm >= productAlarmSetting.ThresholdValue)
                {
                    // Entries are keyed by the interface id as well, so one product can have a
                    // separate pending low-signal alarm per wireless interface.
                    this.RemovePotentialNotification(product.Id, productAlarmSetting.Id, wirelessInterface.Id);
                }
                else
                {
                    LowSignalThresholdNotification lowSignalThresholdNotification = new LowSignalThresholdNotification
                    {
                        Product = product,
                        AlarmSetting = productAlarmSetting,
                        WirelessInterfaceId = wirelessInterface.Id,
                        CreationDateTime_Utc = DateTime.UtcNow,
                        TriggerDateTime_Utc = DateTime.UtcNow.AddMinutes(productAlarmSetting.TriggeredIn_M ?? 0)
                    };
                    this.AddPotentialNotification(lowSignalThresholdNotification);
                }
            });
        }

        private void HandleHighSignalThresholdNotifications(Product product, WirelessInterface wirelessInterface)
        {
            List<AlarmSetting> productAlarmSettings = GetProductAlarmSettings(product.Id, EAlarmType.HighSignalThreshold);
            productAlarmSettings.ForEach(productAlarmSetting =>
            {
                // Mirror of the low case: values at or below the threshold clear the pending
                // alarm. For example, with threshold -40 a signal of -30 queues one. A null
                // threshold also makes this comparison false.
                if (wirelessInterface.CurrentStatus.Signal_dBm <= productAlarmSetting.ThresholdValue)
                {
                    this.RemovePotentialNotification(product.Id, productAlarmSetting.Id, wirelessInterface.Id);
                }
                else
                {
                    HighSignalThresholdNotification highSignalThresholdNotification = new HighSignalThresholdNotification
                    {
                        Product = product,
                        AlarmSetting = productAlarmSetting,
                        WirelessInterfaceId = wirelessInterface.Id,
                        CreationDateTime_Utc = DateTime.UtcNow,
                        TriggerDateTime_Utc = DateTime.UtcNow.AddMinutes(productAlarmSetting.TriggeredIn_M ?? 0)
                    };
                    this.AddPotentialNotification(highSignalThresholdNotification);
                }
            });
        }

        public void HandleLicenseDepletionDateTime(DateTime licenseDepletionDateTime_Utc)
        {
            // Only application-wide settings apply, because the license is not tied to a product.
            List<AlarmSetting> alarmSettings = GetApplicationAlarmSettings(EAlarmType.LowLicenseDuration);
            alarmSettings.ForEach(applicationAlarmSetting =>
            {
                // ThresholdValue is a number of days of warning. With ThresholdValue = 30, a
                // depletion date 20 days away is at or before the 30-day horizon, so a
                // notification is queued; one 45 days away is not.
                DateTime alertStartDateTime = DateTime.UtcNow.AddDays(applicationAlarmSetting.ThresholdValue ?? 0);
                // Nothing is ever removed here when the date moves past the horizon. A queued
                // notification simply fires on the next tick.
                if (licenseDepletionDateTime_Utc <= alertStartDateTime)
                {
                    LowLicenseDurationNotification lowLicenseDurationNotification = new LowLicenseDurationNotification
                    {
                        AlarmSetting = applicationAlarmSetting,
                        CreationDateTime_Utc = DateTime.UtcNow,
                        TriggerDateTime_Utc = DateTime.UtcNow
                    };
                    this.AddPotentialNotification(lowLicenseDurationNotification);
                }
            });
        }

        public void HandleProductLicenseExpiration(Product product, DateTime productLicenseExpiration_Utc)
        {
            // Notifications are queued unconditionally for each matching setting; the expiration
            // date parameter is not used in building them.
            List<AlarmSetting> productAlarmSettings = GetProductAlarmSettings(product.Id, EAlarmType.ProductLicenseExpiration);
            productAlarmSettings.ForEach(productAlarmSetting =>
            {
                ProductLicenseExpirationNotification productLicenseExpirationNotification = new ProductLicenseExpirationNotification
                {
                    Product = product,
                    AlarmSetting = productAlarmSetting,
                    CreationDateTime_Utc = DateTime.UtcNow,
                    TriggerDateTime_Utc = DateTime.UtcNow
                };
                this.AddPotentialNotification(productLicenseExpirationNotification);
            });
        }

        public void HandleProductStorageChanges(Product product)
        {
            List<AlarmSetting> productAlarmSettings = GetProductAlarmSettings(product.Id, EAlarmType.AvailableStorageThreshold);
            productAlarmSettings.ForEach(productAlarmSetting =>
            {
                // ThresholdValue is compared with AvailableDataSize_Pr. For example, with
                // threshold 10, a value of 8 queues a notification and 12 queues nothing. A value
                // above the threshold does not remove an already queued storage alarm.
                if (product.CurrentStatus.ProductStorageStatus.AvailableDataSize_Pr <= productAlarmSetting.ThresholdValue)
                {
                    AvailableStorageThresholdNotification availableStorageThresholdNotification = new AvailableStorageThresholdNotification
                    {
                        Product = product,
                        AlarmSetting = productAlarmSetting,
                        CreationDateTime_Utc = DateTime.UtcNow,
                        TriggerDateTime_Utc = DateTime.UtcNow
                    };
                    this.AddPotentialNotification(availableStorageThresholdNotification);
                }
            });
        }


        public void HandleProductReboot(Product product)
        {
            List<AlarmSetting> productAlarmSettings = GetProductAlarmSettings(product.Id, EAlarmType.Reboot);
            productAlarmSettings.ForEach(productAlarmSetting =>
            {
                // Fires on the next tick, like configuration changes; no delay is applied.
                RebootNotification rebootNotification = new RebootNotification
                {
                    Product = product,
                    AlarmSetting = productAlarmSetting,
                    CreationDateTime_Utc = DateTime.UtcNow,
                    TriggerDateTime_Utc = DateTime.UtcNow
                };
                this.AddPotentialNotification(rebootNotification);

            });
        }
        public void HandleProductDeletion(string productId)
        {
            // The two locks are taken one after the other, not nested, so this method never holds
            // both at once.
            lock (PotentialNotificationLockObject)
            {
                _logger.LogDebug("AlarmService : Remove potential notifications for the product Id : " + productId);

                // Drops every pending notification for the product, whatever its alarm type or
                // wireless interface.
                _potentialNotifications.RemoveAll(potentialNotification =>
                {
                    if (potentialNotification.Product?.Id == productId)
                    {
                        return true;
                    }
                    return false;
                });       
            }

            lock (AlarmSettingLockObject)
            {
                _logger.LogDebug("AlarmService : Remove Alarm settings for the product Id : " + productId);

                if (_productId2AlarmSettings.ContainsKey(productId))
                {
                    _productId2AlarmSettings.Remove(productId);
                    // Broadcasts only when the product had cached settings. Listeners, possibly
                    // including this service, respond by reloading from the database.
                    HandleAlarmSettingDataChanges();
                }

            }
        }

        /// <summary>
        /// Sends an empty AlarmSettingUpdated signal to every connected client. The payload carries
        /// no data; receivers only react to its arrival by reloading. AssociatedClientId marks this
        /// client as the sender.
        /// </summary>
        internal void HandleAlarmSettingDataChanges()
        {
            AlarmSettingUpdatedInterServiceSignal alarmSettingUpdatedInterServiceSignal = new AlarmSettingUpdatedInterServiceSignal();
            _interServiceSignalClient.SendToAll(new InterServiceSignalMessage
            {
                Id = alarmSettingUpdatedInterServiceSignal.GetId(),
                Payload = JsonSerializer.Serialize(alarmSettingUpdatedInterServiceSignal),
                AssociatedClientId = LaunchSettingService.GetClientId()
            });
        }
        internal void AddPotentialNotification(BaseNotification baseNotification)
        {
            lock (PotentialNotificationLockObject)
            {
                _logger.LogDebug($"AlarmService : Add potential notification for the product Id : {baseNotification.Product?.Id} && alarm setting Id : {baseNotification.AlarmSetting.Id} && wirelessInterface Id : {baseNotification.WirelessInterfaceId}");
                // Duplicate detection uses List.Contains, which relies on BaseNotification's
                // Equals.
                if (!_potentialNotifications.Contains(baseNotification))
                {
                    _potentialNotifications.Add(baseNotification);
                }
            }
        }
        private void RemovePotentialNotification(BaseNotification baseNotification)
        {
            // Reduces a notification to its matching key: product id, alarm setting id and
            // wireless interface id.
            RemovePotentialNotification(baseNotification.Product?.Id, baseNotification.AlarmSetting.Id, baseNotification.WirelessInterfaceId);
        }

        private void AddNotificationWmlog(Wmlog wmlog)
        {
            // A logging failure is caught and logged, so the remaining notifications in
            // HandleTiggeredNotifications are still processed.
            try
            {
                using var scope = _rootServiceProvider.CreateScope();
                LogBL? logBL = scope.ServiceProvider.GetService<LogBL>();
                logBL!.AddLog(wmlog);
            }
            catch (Exception e)
            {
                _logger.LogError("AlarmService : Cannot save new notification wmlog error: " + e.Message);
            }
        }
        /// <summary>
        /// Removes every entry matching all three keys. A null productId matches product-less
        /// notifications, and the default null wireless id matches only entries without an
        /// interface.
        /// </summary>
        internal void RemovePotentialNotification(string? productId, int alarmSettingId, int? wirelessInterfaceId = null)
        {
            lock (PotentialNotificationLockObject)
            {
                _logger.LogDebug($"AlarmService : Remove potential notifications for the product Id : {productId} && " +
                        $"alarm setting Id : {alarmSettingId} && " +
                        $"wirelessInterface Id : {wirelessInterfaceId}");

                _potentialNotifications.RemoveAll(potentialNotification =>
                {
                    // Null values compare equal here, so an entry matches only when it and the
                    // arguments agree on which keys are absent.
                    if (potentialNotification.Product?.Id == productId &&
                        potentialNotification.AlarmSetting.Id == alarmSettingId &&
                        potentialNotification.WirelessInterfaceId == wirelessInterfaceId)
                    {
                        return true;
                    }
                    return false;
                });
            }
        }


        /// <summary>
        /// Returns a new list built under the lock, so callers can iterate and queue notifications
        /// after the lock is released while a reload replaces the cache. Product-specific matches
        /// come first, then application-wide ones.
        /// </summary>
        private List<AlarmSetting> GetProductAlarmSettings(string? productId, EAlarmType alarmType)
        {
            List<AlarmSetting> productAlarmSettings;
            lock (AlarmSettingLockObject)
            {
                productAlarmSettings = new List<AlarmSetting>();
                // The null-forgiving operator only silences the compiler; the dictionary itself
                // rejects a null key.
                if (_productId2AlarmSettings.ContainsKey(productId!))
                {
                    _productId2AlarmSettings[productId!].ForEach(alarmSetting =>
                    {
                        if (alarmSetting.Type == alarmType)
                        {
                            productAlarmSettings.Add(alarmSetting);
                        }
                    });
                }

                if (_productId2AlarmSettings.ContainsKey(ApplicationAlarmSettingKey))
                {
                    List<AlarmSetting> applicationAlarmSettings = _productId2AlarmSettings[ApplicationAlarmSettingKey];
                    applicationAlarmSettings.ForEach(alarmSetting =>
                    {
                        if (alarmSetting.Type == alarmType)
                        {
                            productAlarmSettings.Add(alarmSetting);
                        }
                    });
                }

                return productAlarmSettings;
            }
        }

        /// <summary>
        /// Same filtering as GetProductAlarmSettings, but reads only the application-wide entry.
        /// </summary>
        private List<AlarmSetting> GetApplicationAlarmSettings(EAlarmType alarmType)
        {
            List<AlarmSetting> productAlarmSettings;
            lock (AlarmSettingLockObject)
            {
                productAlarmSettings = new List<AlarmSetting>();
                if (_productId2AlarmSettings.ContainsKey(ApplicationAlarmSettingKey))
                {
                    List<AlarmSetting> applicationAlarmSettings = _productId2AlarmSettings[ApplicationAlarmSettingKey];
                    applicationAlarmSettings.ForEach(alarmSetting =>
                    {
                        if (alarmSetting.Type == alarmType)
                        {
                            productAlarmSettings.Add(alarmSetting);
                        }
                    });
                }

                return productAlarmSettings;
            }
        }
        public void RegisterInterServiceSignalHandlers()
        {
            // Routes AlarmSettingUpdated signals to the handler below; Initialize calls this after
            // the first load.
            _interServiceSignalClient.RegisterSignalHandler<AlarmSettingUpdatedInterServiceSignal>(HandleAlarmSettingUpdatedInterServiceSignal);
        }

        public void HandleAlarmSettingUpdatedInterServiceSignal(string signalPayload, string associatedClientId)
        {
            // The payload is only checked to deserialize. Its content and the sender's client id
            // are ignored, so a signal sent by this same client also triggers a reload.
            var result = signalPayload.TryDeserialize<AlarmSettingUpdatedInterServiceSignal>();
            if (result.Item1)
            {
                // A reload clears all pending notifications, including delayed ones that have not
                // yet fired.
                MergeAlarmSettingsFromDB();
            }
        }

        private void OnInerServiceSignalClientReConnected(object? sender, EventArgs e)
        {
            _logger.LogDebug("AlarmService : Handle inter service signal client reconnection");
            // Rebuilds the cache after a reconnection, covering any settings updates that were not
            // received as signals while the client was disconnected.
            MergeAlarmSettingsFromDB();
        }
    }
}
