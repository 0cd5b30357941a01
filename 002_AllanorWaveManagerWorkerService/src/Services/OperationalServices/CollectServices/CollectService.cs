/*
 * Keeps in-memory caches of products, elements, wireless and network interfaces and associated
 * clients loaded from the business layer, routes MQTT configuration and status messages to
 * handlers by topic prefix, and queues status changes and records in lock-guarded collections. Six
 * periodic timers then flush those queues to storage, mark silent products and clients as
 * unreachable or disconnected, and re-poll products for configuration. The host is expected to
 * call Initialize first (resolve services, load caches, register topics and the consumer), then
 * Start (create timers), and Stop to dispose timers, flush the queues and empty the caches. Timer
 * callbacks run on thread-pool threads, so shared caches are concurrent dictionaries and every
 * pending queue has its own lock.
 */
#nullable disable

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Allanor.WaveManager.Communication.Services.ClientManagerServices;
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.MqttData;
using Allanor.WaveManager.MqttData.Enums;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.LicensedFeatureManagers;
using Allanor.WaveManager.WorkerService.Services.BusinessLogicServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.AlarmServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.DeploymentServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.LicenseServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.MqttServices;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.CollectServices
{
    public partial class CollectService : BaseMqttMessageConsumer, ICollectService, IOperationalService, IInterServiceSignalListener
	{
		/// <summary>
		/// Timer periods in milliseconds: 5000 is 5 s for reachability, 10000 is 10 s for
		/// configuration requests and for saving, 60000 is 1 min, 3600000 is 1 h and 300000 is 5
		/// min.
		/// </summary>
		private const int PRODUCT_REACHABILITY_CHECK_INTERVAL_MS = 5000;
		private const int PRODUCT_CONFIGURATION_DATA_REQUEST_INTERVAL_MS = 10000;
		private const int STATUSES_RECORD_SAVING_INTERVAL_MS = 10000;
		private const int PRODUCT_HIGH_DATA_CHECK_INTERVAL_MS = 60000;
		private const int PRODUCT_STORAGE_CHECK_INTERVAL_MS = 3600000;
		private const int PENDING_PRODUCT_ASSOCIATION_CHECK_INTERVAL_MS = 300000;

		/// <summary>
		/// Dependent services are resolved from this provider in Initialize, not in the
		/// constructor, so the fields below stay null until Initialize has run.
		/// </summary>
		private readonly IServiceProvider _rootServiceProvider;
        private readonly IInterServiceSignalClient _interServiceSignalClient;
        /// <summary>
        /// Null until Initialize; timer callbacks use them, which is why Start must come after
        /// Initialize.
        /// </summary>
        private ILicenseService _licenseService;
        private IAlarmService _alarmService;
        private IDeploymentService _deploymentService;

        #region Services parameters
        private SettingBL _settingBL;
		/// <summary>
		/// Settings snapshot read once in Initialize; the reachability and connectivity checks read
		/// their timeouts from it.
		/// </summary>
		private CollectSetting _currentCollectSetting;

        protected readonly ILicensedFeatureManager _licensedFeatureManager;
		private CatalogBL _catalogBL;
		private GroupBL _groupBL;

        /// <summary>
        /// Null while the service is stopped; InitializeTimers only creates timers that are null
        /// and DisposeTimers sets them back to null, so Start after Stop creates fresh ones.
        /// </summary>
        private System.Timers.Timer _productReachabilityCheckTimer;
        private System.Timers.Timer _productConfigurationDataRequestTimer;
        private System.Timers.Timer _statusesAndRecordsSavingTimer;
        private System.Timers.Timer _productHighVolumeDataCheckTimer;
        private System.Timers.Timer _productStorageCheckTimer;
        private System.Timers.Timer _pendingProductAssociationCheckTimer;

        /// <summary>
        /// Caches of stored items keyed by product id, formatted id or MAC address, read by timer
        /// callbacks and message handlers on different threads, hence concurrent dictionaries.
        /// </summary>
        private ConcurrentDictionary<string, Product> _productId2Products { get; set; } = new ConcurrentDictionary<string, Product>();
        private ConcurrentDictionary<string, Element> _formattedId2Elements { get; set; } = new ConcurrentDictionary<string, Element>();
        private ConcurrentDictionary<string, WirelessInterface> _formattedId2WirelessInterfaces { get; set; } = new ConcurrentDictionary<string, WirelessInterface>();
        private ConcurrentDictionary<string, NetworkInterface> _formattedId2NetworkInterfaces { get; set; } = new ConcurrentDictionary<string, NetworkInterface>();
        private ConcurrentDictionary<string, AssociatedClient> _macAddress2AssociatedClients { get; set; } = new ConcurrentDictionary<string, AssociatedClient>();
        private ConcurrentDictionary<string, List<string>> _formattedId2KnownRoamingBSsids { get; set; } = new ConcurrentDictionary<string, List<string>>();
		/// <summary>
		/// One lock object per formatted id, for roaming work on that item.
		/// </summary>
		private readonly ConcurrentDictionary<string, object> _formattedId2RoamingLockObjects = new ConcurrentDictionary<string, object>();

        /// <summary>
        /// Pending status queues keyed by id, so each holds at most one pending status per item
        /// until the next flush; each queue is guarded by the lock declared beside it.
        /// </summary>
        private readonly Dictionary<string, Product> _productId2PendingProductStatuses = new Dictionary<string, Product>();
        private readonly object _productStatusLock = new object();

        private readonly Dictionary<string, Element> _formattedId2PendingElementStatuses = new Dictionary<string, Element>();
        private readonly object _elementStatusLock = new object();

        private readonly Dictionary<string, WirelessInterface> _formattedId2PendingWirelessInterfaceStatuses = new Dictionary<string, WirelessInterface>();
        private readonly object _wirelessInterfaceStatusLock = new object();

        private readonly Dictionary<string, NetworkInterface> _formattedId2PendingNetworkInterfaceStatuses = new Dictionary<string, NetworkInterface>();
        private readonly object _networkInterfaceStatusLock = new object();

        private readonly Dictionary<string, AssociatedClient> _macAddress2Pending2AssociatedClientStatuses = new Dictionary<string, AssociatedClient>();
        private readonly object _associatedClientStatusLock = new object();

        /// <summary>
        /// Pending record lists only grow until SaveRecordGroup flushes them; each is guarded by
        /// the lock declared beside it.
        /// </summary>
        private readonly List<GnssRecord> _pendingGnssRecords = new List<GnssRecord>();
        private readonly object _gnssRecordLock = new object();

        private readonly List<RoamingRecord> _pendingRoamingRecords = new List<RoamingRecord>();
        private readonly object _roamingRecordLock = new object();

        private readonly List<WirelessInterfaceRecord> _pendingWirelessInterfaceRecords = new List<WirelessInterfaceRecord>();
        private readonly object _wirelessInterfaceRecordLock = new object();

        private readonly List<CellularElementRecord> _pendingCellularElementRecords = new List<CellularElementRecord>();
        private readonly object _cellularElementRecordLock = new object();

        private readonly List<BandwidthRecord> _pendingBandwidthRecords = new List<BandwidthRecord>();
        private readonly object _bandwidthRecordLock = new object();

        private readonly List<Syslog> _pendingSyslogs = new List<Syslog>();
        private readonly object _syslogLock = new object();
        private readonly List<Wmlog> _pendingWmlogs = new List<Wmlog>();
        private readonly object _wmlogLock = new object();

        private Random _random = new Random();
        /// <summary>
        /// Chart colour per formatted id, seeded from the stored ChartColor of elements and
        /// interfaces when the caches load.
        /// </summary>
        private ConcurrentDictionary<string, string> _formattedId2ChartColors { get; set; } = new ConcurrentDictionary<string, string>();
        #endregion

        /// <summary>
        /// Only stores dependencies and subscribes to the reconnection event; all other setup waits
        /// for Initialize.
        /// </summary>
        public CollectService(IServiceProvider serviceProvider, ILogger<CollectService> logger, IClientManagerInterface clientManagerInterface, IInterServiceSignalClient interServiceSignalClient, ILicensedFeatureManager licensedFeatureManager) : base(logger, clientManagerInterface)
		{
			_rootServiceProvider = serviceProvider;
            _interServiceSignalClient = interServiceSignalClient;
            _licensedFeatureManager = licensedFeatureManager;

            _interServiceSignalClient.InterServiceSignalClientReConnected += OnInerServiceSignalClientReConnected;
        }

        #region ICollectService implementation
        public int InitializationOrder => 3;

		public string Name => "CollectService";

        /// <summary>
        /// Services are resolved before InitializeNetworkItems because it and the handlers use
        /// them, and caches are filled before topics and the consumer are registered, so incoming
        /// messages find stored items already cached.
        /// </summary>
        public void Initialize()
		{
            _logger.LogDebug("Initialize CollectService");

            _licenseService = _rootServiceProvider.GetRequiredService<ILicenseService>();
            // Assigns a field declared in the base consumer class.
            _mqttClientService = _rootServiceProvider.GetRequiredService<IMqttClientService>();
            _alarmService = _rootServiceProvider.GetRequiredService<IAlarmService>();
            _deploymentService = _rootServiceProvider.GetRequiredService<IDeploymentService>();

            _settingBL = _rootServiceProvider.GetRequiredService<SettingBL>();
			_currentCollectSetting = _settingBL.GetCurrentSetting<CollectSetting>();

			_catalogBL = _rootServiceProvider.GetRequiredService<CatalogBL>();
			_groupBL = _rootServiceProvider.GetRequiredService<GroupBL>();

            InitializeNetworkItems();
            InitializeMqttTopics();
            RegisterMqttConsumer();
            RegisterInterServiceSignalHandlers();
		}

        public void Start()
        {
            _logger.LogDebug("Start CollectService");

            // Only creates timers; the caches and services they use come from Initialize.
            InitializeTimers();
        }

        public void Stop()
        {
            _logger.LogDebug("Stop CollectService");

            // Timers stop first so no new check or flush starts while the queues are being saved
            // and cleared.
            DisposeTimers();
            // Emptying the prefix map lets a later InitializeMqttTopics add the same prefixes
            // again.
            _mqqtMessageTopicPrefix2MessageHandlers.Clear();

            // Queued statuses and records are saved before the caches are cleared.
            SavePendingStatuses();
            SavePendingRecords();

            // The caches are refilled only by InitializeNetworkItems during the next Initialize.
            _productId2Products.Clear();
            _formattedId2Elements.Clear();
            _formattedId2WirelessInterfaces.Clear();
            _formattedId2NetworkInterfaces.Clear();
            _formattedId2KnownRoamingBSsids.Clear();
            _macAddress2AssociatedClients.Clear();

            // Queues are cleared under their locks because message handlers may still be enqueuing
            // on other threads.
            lock (_productStatusLock) _productId2PendingProductStatuses.Clear();
            lock (_elementStatusLock) _formattedId2PendingElementStatuses.Clear();
            lock (_wirelessInterfaceStatusLock) _formattedId2PendingWirelessInterfaceStatuses.Clear();
            lock (_networkInterfaceStatusLock) _formattedId2PendingNetworkInterfaceStatuses.Clear();
            lock (_associatedClientStatusLock) _macAddress2Pending2AssociatedClientStatuses.Clear();

            lock (_wirelessInterfaceRecordLock) _pendingWirelessInterfaceRecords.Clear();
            lock (_gnssRecordLock) _pendingGnssRecords.Clear();
            lock (_cellularElementRecordLock) _pendingCellularElementRecords.Clear();
            lock (_roamingRecordLock) _pendingRoamingRecords.Clear();
            lock (_bandwidthRecordLock) _pendingBandwidthRecords.Clear();
        }
        #endregion

        #region Timers
        private void InitializeTimers()
		{
			_logger.LogDebug("CollectService InitializeTimers");

            // Each timer is created only when absent, so a second Start adds no duplicate timer;
            // AutoReset keeps it firing every period and Enabled starts it at once.
            if (_productReachabilityCheckTimer == null)
            {
                _productReachabilityCheckTimer = new System.Timers.Timer(PRODUCT_REACHABILITY_CHECK_INTERVAL_MS);
                _productReachabilityCheckTimer.Elapsed += OnProductReachabilityCheckTimerTriggered;
                _productReachabilityCheckTimer.AutoReset = true;
                _productReachabilityCheckTimer.Enabled = true;
            }

            if (_productConfigurationDataRequestTimer == null)
            {
                _productConfigurationDataRequestTimer = new System.Timers.Timer(PRODUCT_CONFIGURATION_DATA_REQUEST_INTERVAL_MS);
                _productConfigurationDataRequestTimer.Elapsed += OnProductConfigurationDataRequestTimerTriggered;
                _productConfigurationDataRequestTimer.AutoReset = true;
                _productConfigurationDataRequestTimer.Enabled = true;
            }

            if (_statusesAndRecordsSavingTimer == null)
            {
                _statusesAndRecordsSavingTimer = new System.Timers.Timer(STATUSES_RECORD_SAVING_INTERVAL_MS);
                _statusesAndRecordsSavingTimer.Elapsed += OnStatusesRecordsSavingTimerTriggered;
                _statusesAndRecordsSavingTimer.AutoReset = true;
                _statusesAndRecordsSavingTimer.Enabled = true;
            }

            if (_productHighVolumeDataCheckTimer == null)
            {
                _productHighVolumeDataCheckTimer = new System.Timers.Timer(PRODUCT_HIGH_DATA_CHECK_INTERVAL_MS);
                _productHighVolumeDataCheckTimer.Elapsed += OnProductHighVolumeDataCheckTimerTriggered;
                _productHighVolumeDataCheckTimer.AutoReset = true;
                _productHighVolumeDataCheckTimer.Enabled = true;
            }

            if (_productStorageCheckTimer == null)
            {
                _productStorageCheckTimer = new System.Timers.Timer(PRODUCT_STORAGE_CHECK_INTERVAL_MS);
                _productStorageCheckTimer.Elapsed += OnProductStorageCheckTimerTriggered;
                _productStorageCheckTimer.AutoReset = true;
                _productStorageCheckTimer.Enabled = true;
            }

            if (_pendingProductAssociationCheckTimer == null)
            {
                _pendingProductAssociationCheckTimer = new System.Timers.Timer(PENDING_PRODUCT_ASSOCIATION_CHECK_INTERVAL_MS);
                _pendingProductAssociationCheckTimer.Elapsed += OnPendingProductAssociationCheckTimerTriggered;
                _pendingProductAssociationCheckTimer.AutoReset = true;
                _pendingProductAssociationCheckTimer.Enabled = true;
            }
        }

        private void DisposeTimers()
        {
            _logger.LogDebug("CollectService DisposeTimers");

            // Null-conditional calls let Stop run even if Start never ran.
            _productReachabilityCheckTimer?.Stop();
            _productReachabilityCheckTimer?.Dispose();
            _productReachabilityCheckTimer = null;

            _productConfigurationDataRequestTimer?.Stop();
            _productConfigurationDataRequestTimer?.Dispose();
            _productConfigurationDataRequestTimer = null;

            _statusesAndRecordsSavingTimer?.Stop();
            _statusesAndRecordsSavingTimer?.Dispose();
            _statusesAndRecordsSavingTimer = null;

            _productHighVolumeDataCheckTimer?.Stop();
            _productHighVolumeDataCheckTimer?.Dispose();
            _productHighVolumeDataCheckTimer = null;

            _productStorageCheckTimer?.Stop();
            _productStorageCheckTimer?.Dispose();
            _productStorageCheckTimer = null;

            _pendingProductAssociationCheckTimer?.Stop();
            _pendingProductAssociationCheckTimer?.Dispose();
            _pendingProductAssociationCheckTimer = null;
        }
        #endregion

        /// <summary>
        /// Loads every stored item through business classes resolved in a fresh scope; the scope is
        /// disposed at the end of the using, while the loaded entities stay in the caches. TryAdd
        /// keeps the first entry for a duplicate key, so in the chart colour map elements, loaded
        /// first, win over a wireless or network interface sharing the same formatted id.
        /// </summary>
        private void InitializeNetworkItems()
		{
			_logger.LogDebug("CollectService InitializeNetworkItems");
            using (var scope = _rootServiceProvider.CreateScope())
            {
                _productId2Products.Clear();
                var productBL = scope.ServiceProvider.GetService<ProductBL>();
                productBL.GetAllProducts().ForEach(product =>
                {
                    _productId2Products.TryAdd(product.Id, product);
                });

                _formattedId2ChartColors.Clear();

                _formattedId2Elements.Clear();
                var elementBL = scope.ServiceProvider.GetService<ElementBL>();
                elementBL.GetAllElements().ToList().ForEach(storedElement =>
                {
                    _formattedId2Elements.TryAdd(storedElement.FormattedId, storedElement);
                    _formattedId2ChartColors.TryAdd(storedElement.FormattedId, storedElement.ChartColor);
				});

                _formattedId2WirelessInterfaces.Clear();
                _macAddress2AssociatedClients.Clear();
                var wirelessItemBL = scope.ServiceProvider.GetService<WirelessInterfaceBL>();
                wirelessItemBL.GetAllWirelessItems<WirelessInterface>().ToList().ForEach(wirelessInterface =>
                {
                    _formattedId2WirelessInterfaces.TryAdd(wirelessInterface.FormattedId, wirelessInterface);
                    _formattedId2ChartColors.TryAdd(wirelessInterface.FormattedId, wirelessInterface.ChartColor);
                });
                wirelessItemBL.GetAllWirelessItems<AssociatedClient>().ToList().ForEach(associatedClient =>
                {
                    _macAddress2AssociatedClients.TryAdd(associatedClient.MacAddress, associatedClient);
                });

                _formattedId2NetworkInterfaces.Clear();
                var networkInterfaceBL = scope.ServiceProvider.GetService<NetworkInterfaceBL>();
                networkInterfaceBL.GetAllNetworkInterfaces().ToList().ForEach(networkInterface =>
                {
                    _formattedId2NetworkInterfaces.TryAdd(networkInterface.FormattedId, networkInterface);
                    _formattedId2ChartColors.TryAdd(networkInterface.FormattedId, networkInterface.ChartColor);
                });

                // Pending statuses and records from before the reload are dropped; the syslog and
                // wmlog lists are not cleared here.
                _productId2PendingProductStatuses.Clear();
                _formattedId2PendingElementStatuses.Clear();
                _formattedId2PendingWirelessInterfaceStatuses.Clear();
                _formattedId2PendingNetworkInterfaceStatuses.Clear();
                _macAddress2Pending2AssociatedClientStatuses.Clear();
                _pendingWirelessInterfaceRecords.Clear();
                _pendingGnssRecords.Clear();
                _pendingCellularElementRecords.Clear();
                _pendingRoamingRecords.Clear();
                _pendingBandwidthRecords.Clear();
            }
        }

        /// <summary>
        /// Four topic prefixes, each mapped to its handler; the base consumer uses this map to
        /// dispatch incoming messages.
        /// </summary>
        public override void InitializeMqttTopics()
        {
            _mqqtMessageTopicPrefix2MessageHandlers.Add("configuration/state/", HandleMqttConfigurationStateMessage);
            _mqqtMessageTopicPrefix2MessageHandlers.Add("configuration/data/", HandleMqttConfigurationDataMessage);
            _mqqtMessageTopicPrefix2MessageHandlers.Add("status/", HandleMqttStatusMessage);
            _mqqtMessageTopicPrefix2MessageHandlers.Add("compressed/status/", HandleMqttCompressedStatusMessage);
        }

		/// <summary>
		/// Every 5 s, checks products first and then associated clients.
		/// </summary>
		private void OnProductReachabilityCheckTimerTriggered(object source, System.Timers.ElapsedEventArgs e)
		{
            CheckProductReachabilities();
            CheckAssociatedClientConnectivities();
        }

		/// <summary>
		/// Silence is measured from LastDetectionDateTime_Utc, or from AssociationDateTime_Utc for
		/// a product never detected. Example with an unreachability timeout of 60 s and an
		/// inactivity timeout of 10 min: at 70 s of silence a reachable product is marked
		/// unreachable and its status queued; later, while silence stays under 600 s, a state
		/// request is sent and the next check is pushed out by the silence so far, e.g. at 120 s
		/// the next is due at 240 s, then 480 s, so polls back off roughly twice as far each time.
		/// </summary>
		private void CheckProductReachabilities()
		{
			try
			{
				foreach (var storedProduct in _productId2Products.Values)
                {
                    int missingInformationDuration_S = (int)(DateTime.UtcNow - (storedProduct.CurrentStatus.LastDetectionDateTime_Utc ?? storedProduct.AssociationDateTime_Utc)).TotalSeconds;

                    if (missingInformationDuration_S > _currentCollectSetting.ProductUnreachabilityTimeout_S)
                    {
                        if (storedProduct.CurrentStatus.IsReachable)
                        {
                            // The flag flips before HandleProductReachabilityChanges so the
                            // handler sees the new state; only the reachable-to-unreachable
                            // transition queues a status, once.
                            storedProduct.CurrentStatus.IsReachable = false;
                            HandleProductReachabilityChanges(storedProduct);
                            storedProduct.CurrentStatus.LastUpdateDateTime_Utc = DateTime.UtcNow;
                            EnqueuePendingProductStatus(storedProduct);
                        }
                        else 
                        {
							// Products still waiting for connection are polled beyond the
							// inactivity window; others stop being polled once silence exceeds
							// ProductInactivityTimeout_M times 60 seconds.
							if ((storedProduct.CurrentStatus.IsWaitingForConnection || missingInformationDuration_S < _currentCollectSetting.ProductInactivityTimeout_M * 60) && storedProduct.NextReachabilityCheckDateTime_Utc < DateTime.UtcNow)
							{
								SendProductConfigurationStateRequest(storedProduct.Id);
								storedProduct.NextReachabilityCheckDateTime_Utc = DateTime.UtcNow.AddSeconds(missingInformationDuration_S);
							}
						}
                    }
                    else if (storedProduct.CurrentStatus.IsWaitingForConnection && storedProduct.NextReachabilityCheckDateTime_Utc < DateTime.UtcNow)
                    {
                        SendProductConfigurationStateRequest(storedProduct.Id);
                        storedProduct.NextReachabilityCheckDateTime_Utc = DateTime.UtcNow.AddSeconds(missingInformationDuration_S);
                    }
                }
            }
			catch (Exception ex)
			{
				_logger.LogError($"CollectService : Cannot update product reachabilities, error: {ex.Message}");
			}
        }

		/// <summary>
		/// Uses the product unreachability timeout for clients too; only Connected clients change,
		/// so each disconnection is queued once rather than on every tick.
		/// </summary>
		private void CheckAssociatedClientConnectivities()
		{
			try
            {
                var storedAssociatedClients = _macAddress2AssociatedClients.Values;
				foreach (var storedAssociatedClient in storedAssociatedClients)
				{
                    int missingInformationDuration_S = (int)(DateTime.UtcNow - storedAssociatedClient.CurrentStatus.LastConnectionDateTime_Utc).TotalSeconds;

                    if (storedAssociatedClient.CurrentStatus.ConnectionState == EConnectionState.Connected && missingInformationDuration_S > _currentCollectSetting.ProductUnreachabilityTimeout_S)
					{
						storedAssociatedClient.CurrentStatus.ConnectionState = EConnectionState.NotConnected;
                        UpdatePendingAssociatedClientStatuses(new List<AssociatedClient>() { storedAssociatedClient });
					}
                }
            }
			catch (Exception ex)
			{
				_logger.LogError($"CollectService : Cannot update associated client connectivities, error: {ex.Message}");
            }
        }

		/// <summary>
		/// Every 10 s, asks each licensed, reachable, connected product for the configuration
		/// components it is still waiting for; a product is asked again on each tick while
		/// WaitedConfigurationComponents is not None.
		/// </summary>
		private void OnProductConfigurationDataRequestTimerTriggered(object source, System.Timers.ElapsedEventArgs e)
		{
			_logger.LogDebug("OnProductConfigurationDataRequestTimerTriggered.");

            try
            {
                // Where is lazy, so the license check runs inside the foreach and its exceptions
                // are caught below.
                var storedProducts = _productId2Products.Values.Where(storedProduct =>
                        _licenseService.IsAuthorized(storedProduct.Id, ELicensedFeature.BroModeDevice)
                        && !storedProduct.CurrentStatus.IsWaitingForConnection
                        && storedProduct.CurrentStatus.IsReachable
                        && storedProduct.WaitedConfigurationComponents != EProductConfigurationComponents.None
                    );
                foreach (var storedProduct in storedProducts)
                {
                    SendProductConfigurationComponentsRequest(storedProduct.Id, storedProduct.WaitedConfigurationComponents);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"CollectService : Request product configuration components, error: {ex.Message}");
            }
        }

		/// <summary>
		/// Flushes statuses before records, every 10 s.
		/// </summary>
		private void OnStatusesRecordsSavingTimerTriggered(object source, System.Timers.ElapsedEventArgs e)
		{
            SavePendingStatuses();
			SavePendingRecords();
        }

		/// <summary>
		/// Each group is saved independently because SaveStatusGroup catches its own errors, so a
		/// failure in one group does not stop the later ones.
		/// </summary>
		private void SavePendingStatuses()
		{
			// Product
			SaveStatusGroup(_productId2PendingProductStatuses, _productStatusLock, UpdateStoredProductStatuses, "product");

			// Element
			SaveStatusGroup(_formattedId2PendingElementStatuses, _elementStatusLock, UpdateStoredElementStatuses, "element");

			// Wireless interfaces
			SaveStatusGroup(_formattedId2PendingWirelessInterfaceStatuses, _wirelessInterfaceStatusLock, UpdateStoredWirelessInterfaceStatuses, "wireless interface");

			// Network interfaces
			SaveStatusGroup(_formattedId2PendingNetworkInterfaceStatuses, _networkInterfaceStatusLock, UpdateStoredNetworkInterfaceStatuses, "network interface");

            // Associated client
            SaveStatusGroup(_macAddress2Pending2AssociatedClientStatuses, _associatedClientStatusLock, UpdateStoredAssociatedClientStatuses, "associated client");
        }

		/// <summary>
		/// Copies the queued values and clears the queue under the lock, then saves outside it, so
		/// enqueuers wait only for the copy and not for the save. An empty queue returns without
		/// calling saveAction. If saving throws, the copied batch is logged and discarded, not put
		/// back.
		/// </summary>
		private void SaveStatusGroup<TKey, TValue>(Dictionary<TKey, TValue> pending, object pendingStatusLock, Action<List<TValue>> saveAction, string label)
        {
            List<TValue> pendingStatuses;
            lock (pendingStatusLock)
            {
                if (pending.Count == 0) return;

                pendingStatuses = pending.Values.ToList();
                pending.Clear();
            }

            try
            {
                saveAction(pendingStatuses);
            }
            catch (Exception ex)
            {
                _logger.LogError($"CollectService : Cannot save pending {label} statuses, error: {ex.Message}");
            }
        }

		/// <summary>
		/// Syslogs and wmlogs share the SavePendingLogs action; the label only changes the logged
		/// text.
		/// </summary>
		private void SavePendingRecords()
		{
			// Gnss
			SaveRecordGroup(_pendingGnssRecords, _gnssRecordLock, SavePendingGnssRecords, "GNSS");

			// Roaming
			SaveRecordGroup(_pendingRoamingRecords, _roamingRecordLock, SavePendingRoamingRecords, "roaming");

			// Wireless interface
			SaveRecordGroup(_pendingWirelessInterfaceRecords, _wirelessInterfaceRecordLock, SavePendingWirelessInterfaceRecords, "wireless interface");

			// Cellular
			SaveRecordGroup(_pendingCellularElementRecords, _cellularElementRecordLock, SavePendingCellularElementRecords, "cellular element");

			// Bandwidth
			SaveRecordGroup(_pendingBandwidthRecords, _bandwidthRecordLock, SavePendingBandwidthRecords, "bandwidth");

            // Syslog
            SaveRecordGroup(_pendingSyslogs, _syslogLock, SavePendingLogs, "syslog");

            // Wmlog
            SaveRecordGroup(_pendingWmlogs, _wmlogLock, SavePendingLogs, "wmlog");
        }
    }
}
