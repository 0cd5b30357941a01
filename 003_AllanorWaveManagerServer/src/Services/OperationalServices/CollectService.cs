/*
 * Keeps an in-memory picture of discovered network products, with their functions, elements,
 * groups and telemetry caches, and keeps it in step with the database as fetching jobs report
 * back. Initialize fills the caches from the business-logic services. Start instantiates the
 * non-abstract IFetchingJob classes of the executing assembly by reflection, and a 500 ms timer
 * launches the periodic ones inside the single long-lived _collectScope. Jobs pull work through
 * the Get...Requests methods, which filter cached products by their flags, and push results into
 * the Handle... methods; these mutate cached Product, Function and Element objects in place,
 * persist them through short-lived scopes, notify AlarmService and write Wmlog entries. Deletion
 * has two phases: a flag is saved at once, then a background task clears records and drops the
 * product from cache if the flag is still set. Initialize must run before Start, because the
 * timer's jobs use the scope and caches it creates.
 */
using Allanor.WaveManager.Server.Models;
using Allanor.WaveManager.Server.Services.BusinessLogicServices;
using Allanor.WaveManager.Server.Services.Jobs.Fetching;
using Allanor.WaveManager.Server.Services.Jobs.Tools.Common;
using Allanor.WaveManager.Server.Services.Jobs.Tools.LedTracking;
using Allanor.WaveManager.Server.Services.Jobs.Tools.Ping;
using Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp;
using Allanor.WaveManager.Server.Services.Jobs.Tools.Telemetry;
using Allanor.WaveManager.Server.Services.Jobs.Tools.Udap;
using Allanor.WaveManager.Server.Services.Jobs.Updates;
using Allanor.WaveManager.Server.Services.Jobs.Utilities;
using Allanor.WaveManager.Shared.Enums;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Server.Services.OperationalServices
{
    /// <summary>
    /// Operational service that owns the shared cache. Product objects stored here are the same
    /// instances the handlers change and then pass to UpdateMultipleProducts, so a field set on a
    /// cached product is visible to every reader at once, before the database write happens.
    /// </summary>
    public class CollectService : IOperationalService
    {
        /// <summary>
        /// Root provider, used to open a new scope for each database operation so each
        /// business-logic instance lives for that one call; singletons such as
        /// OperationalSettingBL, CatalogBL and AlarmService are resolved from it directly.
        /// </summary>
        private readonly IServiceProvider _rootServiceProvider;
        private readonly ILogger<CollectService> _logger;

        /// <summary>
        /// Ticks every 500 ms into DoWork; Start checks it against null so a second Start does not
        /// create a second pair of timers, and Stop sets it back to null.
        /// </summary>
        private Timer _collectTimer;
        /// <summary>
        /// Hourly timer for CleanOutdatedRecords; it is created together with _collectTimer in
        /// Start.
        /// </summary>
        private Timer _recordCleaningTimer;

        /// <summary>
        /// Created once in Initialize and not disposed by this class; every RunningFetchingJob and
        /// every one-off job of the Direct regions is initialized with it, unlike the per-call
        /// scopes used for persistence.
        /// </summary>
        private IServiceScope _collectScope;

        private OperationalSettingBL _operationalSettingBL;
        /// <summary>
        /// Snapshot of the settings; HandleOperationalSettingChanges replaces it. Reachability
        /// updates, auto-validation of new products, storage depth, LED duration and telemetry
        /// updates all read it, so it must be set before those paths run.
        /// </summary>
        private OperationalSetting? _currentOperationalSetting;

        /// <summary>
        /// Source of product support decisions: range, firmware support, telemetry, GPS and
        /// configuration-hash capability are all looked up here by product code.
        /// </summary>
        private CatalogBL _catalogBL;

        /// <summary>
        /// Filled by LoadPeriodicJobs and scanned by DoWork on every tick; Stop stops and empties
        /// it.
        /// </summary>
        private List<InternalFetchingJob> _periodicJobs { get; set; } = new List<InternalFetchingJob>();

        /// <summary>
        /// Jobs started by ExecuteJob; each removes itself under lockobj when it raises Stopped.
        /// </summary>
        private List<RunningFetchingJob> _runningJobs { get; set; } = new List<RunningFetchingJob>();

        /// <summary>
        /// Name and IP address of the enabled, up interfaces; replaced as a whole by
        /// HandleInterfaceChanges, so readers holding the old list keep the old values.
        /// </summary>
        private List<Allanor.WaveManager.Server.Services.Jobs.Tools.Common.InterfaceData>? _currentEnabledInterfaceDatas;

        /// <summary>
        /// Main cache keyed by product id. Product ids from discovery, SNMP responses and telemetry
        /// are matched against these keys, and the Except and Intersect calls that compare key sets
        /// use ordinal comparison.
        /// </summary>
        private ConcurrentDictionary<string, Product> _productId2Products { get; set; } = new ConcurrentDictionary<string, Product>();

        /// <summary>
        /// Functions per product. After a configuration fetch the entry is removed by
        /// ClearProductConfiguration and a fresh list is added, so a product can be without an
        /// entry between those two steps.
        /// </summary>
        private ConcurrentDictionary<string, List<Function>?> _productId2Functions { get; set; } = new ConcurrentDictionary<string, List<Function>?>();

        /// <summary>
        /// Elements per product, handled like _productId2Functions;
        /// GetProdcutIdFromElementMacAddress searches across all these lists.
        /// </summary>
        private ConcurrentDictionary<string, List<Element>?> _productId2Elements { get; set; } = new ConcurrentDictionary<string, List<Element>?>();

        /// <summary>
        /// Candidates from the latest remote discovery scan, not yet part of the main cache.
        /// GetRemoteProducts empties it before each scan and SaveRemoteProduct copies an entry into
        /// _productId2Products.
        /// </summary>
        private ConcurrentDictionary<string, Product> _remoteProductId2RemoteProductObjects { get; set; } = new ConcurrentDictionary<string, Product>();

        /// <summary>
        /// Group id to member product ids, kept in step with Product.GroupId by Initialize and the
        /// grouping methods at the end of the class.
        /// </summary>
        private ConcurrentDictionary<int, List<string>> _groupId2ProductIds { get; set; } = new ConcurrentDictionary<int, List<string>>();

        /// <summary>
        /// Latest telemetry association list per product, replaced as a whole each time telemetry
        /// data arrives; GetCurrentTelemetryAssociations reads it.
        /// </summary>
        private ConcurrentDictionary<string, List<TelemetryFunctionState>?> _productId2CurrentTelemetryAssociations { get; set; } = new ConcurrentDictionary<string, List<TelemetryFunctionState>?>();

        /// <summary>
        /// Latest telemetry mesh link list per product, replaced the same way as the associations.
        /// </summary>
        private ConcurrentDictionary<string, List<TelemetryMeshLinkData>?> _productId2CurrentTelemetryMeshLinks { get; set; } = new ConcurrentDictionary<string, List<TelemetryMeshLinkData>?>();

        /// <summary>
        /// Roaming entries seen so far per product, compared by BSsid;
        /// HandleKnownTelemetryRoamingDatas uses it to create LostAssociation entries when a known
        /// BSsid is missing from new data.
        /// </summary>
        private ConcurrentDictionary<string, List<TelemetryFunctionState>> _productId2KnownTelemetryRoamingRecords { get; set; } = new ConcurrentDictionary<string, List<TelemetryFunctionState>>();

        /// <summary>
        /// Shared Random instance for chart colors.
        /// </summary>
        private Random _random = new Random();

        /// <summary>
        /// Chart color per function key. Initialize fills it keyed by function BSsid, while
        /// GetFunctionChartColor reads and writes it keyed by product id plus the function index in
        /// two hex digits. The values are also checked so a new color is not one already handed
        /// out.
        /// </summary>
        private ConcurrentDictionary<string, string> _functionId2FunctionChartColors { get; set; } = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Resolved in Initialize; change handlers call it to raise alarms for new products,
        /// firmware, configuration, reachability, signal and telemetry state.
        /// </summary>
        private AlarmService? _alarmService;

        /// <summary>
        /// Static lock that serializes DoWork's job launches (and the Add to _runningJobs inside
        /// ExecuteJob) with the removals made by the Stopped handlers.
        /// </summary>
        private static readonly object lockobj = new object();

        /// <summary>
        /// Only stores the dependencies; services and caches are resolved in Initialize.
        /// </summary>
        public CollectService(IServiceProvider serviceProvider, ILogger<CollectService> logger)
        {
            _rootServiceProvider = serviceProvider;
            _logger = logger;
        }

        #region IOperationalService members

        public int InitializationOrder => 2;

        public string Name => "CollectService";

        /// <summary>
        /// Resolves the singleton services, creates the shared job scope and loads products,
        /// functions and elements into the caches. Loading uses two temporary scopes that are
        /// disposed right after, so the loaded entity objects outlive the scope that read them.
        /// </summary>
        public void Initialize()
        {
            _logger.LogDebug("CollectService is initialized.");

            // This scope is kept for the service lifetime and handed to every fetching job.
            _collectScope = _rootServiceProvider.CreateScope();

            _operationalSettingBL = _rootServiceProvider.GetRequiredService<OperationalSettingBL>();
            // Read once here; later changes arrive through HandleOperationalSettingChanges.
            _currentOperationalSetting = _operationalSettingBL.GetCurrentOperationalSetting();

            _catalogBL = _rootServiceProvider.GetRequiredService<CatalogBL>();

            _alarmService = _rootServiceProvider.GetRequiredService<AlarmService>();

            using (var scope = _rootServiceProvider.CreateScope())
            {
                var interfaceBL = scope.ServiceProvider.GetService<InterfaceBL>();
                // Only interfaces that are enabled and up are kept, reduced to their IP address
                // and name.
                _currentEnabledInterfaceDatas = interfaceBL.GetEnabledUpInterfaces().Select(itf => new InterfaceData() { IPAddress = itf.IPAddress, Name = itf.Name }).ToList();
            }

            using (var scope = _rootServiceProvider.CreateScope())
            {
                var productBL = scope.ServiceProvider.GetService<ProductBL>();
                // Each product is cached by id and, when it has a group, appended to that group's
                // member list.
                productBL.GetAllProducts().ToList().ForEach((Product product) =>
                {
                    _ = _productId2Products.TryAdd(product.Id, product);
                    if (product.GroupId != null)
                    {
                        // GroupId is known to be non-null inside this branch, so the -1 fallback
                        // does not come into play.
                        _ = _groupId2ProductIds.TryGetValue(product.GroupId ?? -1, out var groupProductIds);
                        // The first product of a group creates the member list; later products of
                        // the same group append to it.
                        if (groupProductIds is not null)
                        {
                            groupProductIds.Add(product.Id);
                        }
                        else
                        {
                            groupProductIds = new List<string>();
                            groupProductIds.Add(product.Id);
                            _ = _groupId2ProductIds.TryAdd(product.GroupId ?? -1, groupProductIds);
                        }
                    };
                });


                var functionBL = scope.ServiceProvider.GetService<FunctionBL>();
                // Functions are grouped per product id; the first function of a product creates
                // the list, the following ones append to it.
                functionBL.GetAllFunctions().ToList().ForEach((Function function) =>
                {
                    bool okGet = _productId2Functions.TryGetValue(function.ProductId, out var functions);
                    if (okGet)
                    {
                        functions.Add(function);
                    }
                    else
                    {
                        functions = new List<Function>();
                        functions.Add(function);
                        _ = _productId2Functions.TryAdd(function.ProductId, functions);
                    }

                    // TryAdd keeps the first color seen when two functions share a BSsid; later
                    // ones are ignored.
                    _ = _functionId2FunctionChartColors.TryAdd(function.BSsid, function.ChartColor);
                });

                var elementBL = scope.ServiceProvider.GetService<ElementBL>();
                // Elements are grouped per product id the same way as functions.
                elementBL.GetAllElements().ToList().ForEach((Element storedElement) =>
                {
                    bool okGet = _productId2Elements.TryGetValue(storedElement.ProductId, out var elements);
                    if (okGet)
                    {
                        elements.Add(storedElement);
                    }
                    else
                    {
                        elements = new List<Element>();
                        elements.Add(storedElement);
                        _ = _productId2Elements.TryAdd(storedElement.ProductId, elements);
                    }
                });
            }
        }

        /// <summary>
        /// Loads the job list, then starts both timers. LoadPeriodicJobs appends without clearing,
        /// and Stop is what empties _periodicJobs, so a Stop followed by Start reloads a fresh set.
        /// </summary>
        public void Start()
        {
            _logger.LogDebug("CollectService is started.");

            LoadPeriodicJobs();

            if (_collectTimer == null)
            {
                // First tick immediately, then every 500 ms. Timer callbacks run on the thread
                // pool, so a slow tick can overlap the next one.
                _collectTimer = new Timer(DoWork, null, TimeSpan.Zero, TimeSpan.FromMilliseconds(500));
                // Cleaning runs immediately, then every 3,600,000 ms, which is one hour.
                _recordCleaningTimer = new Timer(CleanOutdatedRecords, null, TimeSpan.Zero, TimeSpan.FromMilliseconds(3600000));
            }
        }

        /// <summary>
        /// Disposes the collect timer, cancels running jobs, stops periodic jobs and empties the
        /// caches. Inner lists are cleared before their dictionaries so code still holding one of
        /// those lists sees it empty.
        /// </summary>
        public void Stop()
        {
            _logger.LogDebug("Stop CollectService");

            if (_collectTimer != null)
            {
                _collectTimer.Dispose();
                _collectTimer = null;
            }

            // Running jobs are cancelled first, then the periodic job instances are stopped and
            // both lists emptied.
            _runningJobs.ForEach((runningJob) => { CancelRunningJob(runningJob); });
            _runningJobs.Clear();
            _periodicJobs.ForEach((periodicJob) => { UnloadPeriodicJob(periodicJob); });
            _periodicJobs.Clear();

            // The product cache is emptied; Initialize is what fills it again.
            _productId2Products.Clear();

            foreach (var productId2Functions in _productId2Functions)
            {
                productId2Functions.Value.Clear();
            }
            _productId2Functions.Clear();

            foreach (var productId2Elements in _productId2Elements)
            {
                productId2Elements.Value.Clear();
            }
            _productId2Elements.Clear();


            foreach (var groupId2ProductIds in _groupId2ProductIds)
            {
                groupId2ProductIds.Value.Clear();
            }
            _groupId2ProductIds.Clear();
            _remoteProductId2RemoteProductObjects.Clear();
        }
        #endregion

        #region Jobs
        /// <summary>
        /// Wraps the scheduled job in a RunningFetchingJob bound to the shared scope, records it
        /// and starts it. DoWork calls this inside lockobj, so the Add is serialized with the
        /// removals made by Stopped handlers.
        /// </summary>
        private void ExecuteJob(InternalFetchingJob internalJob)
        {
            var job = new RunningFetchingJob(internalJob, _collectScope);
            _runningJobs.Add(job);
            job.Start();
            // The handler runs when the job stops, removes that job from _runningJobs under the
            // same lock, and logs instead of throwing, since it may run on another thread.
            job.Stopped += (s, e) =>
            {
                try
                {
                    lock (lockobj)
                    {
                        _runningJobs.Remove((RunningFetchingJob)s);
                    }
                }
                catch (Exception ex)
                { _logger.LogError(ex.ToString()); }
            };
        }

        /// <summary>
        /// Stops the IFetchingJob instance that the scheduling entry wraps.
        /// </summary>
        private void UnloadPeriodicJob(InternalFetchingJob internalJob)
        {
            internalJob.FetchingJob.Stop();
        }

        /// <summary>
        /// A null entry is skipped; otherwise the running job is asked to cancel.
        /// </summary>
        private void CancelRunningJob(RunningFetchingJob runningFetchingJob)
        {
            if (runningFetchingJob == null)
                return;
            runningFetchingJob.Cancel();
        }

        /// <summary>
        /// Finds by reflection the non-abstract classes of the executing assembly that implement
        /// IFetchingJob, creates one instance of each through its public parameterless constructor
        /// and keeps the periodic ones with a first execution time. Every instantiated job's name
        /// is logged, periodic or not.
        /// </summary>
        private void LoadPeriodicJobs()
        {
            var types = Assembly.GetExecutingAssembly().GetTypes();
            var jobs = types.Where(tpe => typeof(IFetchingJob).IsAssignableFrom(tpe) && !tpe.IsAbstract && tpe.IsClass);

            StringBuilder builder = new StringBuilder();
            foreach (var job in jobs)
            {
                // An empty Type array asks for the public parameterless constructor; a type
                // without one is logged and skipped.
                ConstructorInfo ctor = job.GetConstructor(new Type[] { });
                if (ctor == null)
                {
                    _logger.LogError("Constructeur non trouvé pour le service " + job.Name);
                    continue;
                }
                var fetchingJob = (IFetchingJob)ctor.Invoke(new object[] { });
                // Non-periodic jobs are created only to read their name and are not kept.
                if (fetchingJob.IsPeriodic == true)
                {
                    // First run is scheduled at now plus StartDelay in UTC; a StartDelay of 30
                    // seconds makes the job eligible on the first tick more than 30 seconds after
                    // loading.
                    _periodicJobs.Add(new InternalFetchingJob { FetchingJob = fetchingJob, NextExecution = DateTime.UtcNow.Add(fetchingJob.StartDelay) });
                }
                builder.AppendLine(fetchingJob.Name);
            }
            _logger.LogInformation("Jobs added : \n" + builder.ToString());
        }
        #endregion

        #region Timer
        /// <summary>
        /// On each tick, launches every periodic job whose NextExecution is in the past. The
        /// comparison and launch happen inside lockobj; the list itself is only changed by
        /// LoadPeriodicJobs and Stop.
        /// </summary>
        private void DoWork(object state)
        {
            foreach (var job in _periodicJobs)
            {
                lock (lockobj)
                {
                    if (job.NextExecution < DateTime.UtcNow)
                    {
                        ExecuteJob(job);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes product and function records older than the configured storage depth, counted
        /// back in days from now; a depth of 30 removes records older than 30 days. Errors are
        /// logged so the timer keeps running.
        /// </summary>
        private void CleanOutdatedRecords(object state)
        {
            try
            {
                // A null setting or a failing BL call ends in the catch below and is logged.
                var maxExpirationDate = DateTime.UtcNow.AddDays(-_currentOperationalSetting.DataStorageDepth_D);
                using (var scope = _rootServiceProvider.CreateScope())
                {
                    var productRecordBL = scope.ServiceProvider.GetService<ProductRecordBL>();
                    productRecordBL.RemoveOutdatedProductRecords(maxExpirationDate);

                    var functionRecordBL = scope.ServiceProvider.GetService<FunctionRecordBL>();
                    functionRecordBL.RemoveOutdatedFunctionRecords(maxExpirationDate);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("CollectService : Cannot clean outdated records, error: " + ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Returns the current snapshot; after HandleOperationalSettingChanges a different object
        /// is returned.
        /// </summary>
        public OperationalSetting GetOperationalSetting()
        {
            return _currentOperationalSetting;
        }

        /// <summary>
        /// Null until Initialize has run.
        /// </summary>
        internal List<Jobs.Tools.Common.InterfaceData>? GetEnabledInterfaceDatas()
        {
            return _currentEnabledInterfaceDatas;
        }

        /// <summary>
        /// Builds one basic SNMP request per product that has a catalog range, is supported, has no
        /// IP conflict and is not being deleted. SNMP reachability is not required here, so
        /// unreachable products keep being polled and HandleProductDataFetchingResponse can mark
        /// them reachable again.
        /// </summary>
        internal List<SnmpRequest> GetProductDataFetchingRequests()
        {
            var storedProducts = _productId2Products.Values.Where((product) =>
            {
                return !string.IsNullOrEmpty(product.Range)
                && product.IsSupported
                && !product.HasIPConflict
                && !product.IsDeletionInProgress;
            }).ToList();

            return storedProducts.Select((product) => new SnmpRequest() { ProductId = product.Id, ProductMACAddress = product.MACAddress, ProductIPAddress = product.IPAddress, ProductRange = product.Range, ProductFirmwareExtension = product.FirmwareExtension, ProductInterfaceIPAddress = product.InterfaceIPAddress }).ToList();
        }

        /// <summary>
        /// Builds configuration requests for products that pass the basic filter, are
        /// SNMP-reachable and have HasNewConfiguration set. UpdateStoredProductConfiguration clears
        /// that flag once the configuration is handled, so a product leaves this list until a UDAP
        /// or SNMP data change sets it again.
        /// </summary>
        internal List<SnmpProductConfigurationFetchingRequest> GetProductConfigurationFetchingRequests()
        {
            var snmpProductConfigurationRequests = new List<SnmpProductConfigurationFetchingRequest>();
            var storedProducts = _productId2Products.Values.Where((product) =>
            {
                return !string.IsNullOrEmpty(product.Range)
                && product.IsSupported
                && !product.HasIPConflict && product.IsSnmpReachable
                && product.HasNewConfiguration
                && !product.IsDeletionInProgress;
            }).ToList();

            storedProducts.ForEach((product) =>
            {
                var snmpProductConfigurationRequest = new SnmpProductConfigurationFetchingRequest() { ProductId = product.Id, ProductMACAddress = product.MACAddress, ProductIPAddress = product.IPAddress, ProductRange = product.Range, ProductFirmwareExtension = product.FirmwareExtension, ProductInterfaceIPAddress = product.InterfaceIPAddress };
                // The catalog tells whether cellular and GPS elements should be fetched; a product
                // code without a catalog gets both flags false.
                var productCatalog = _catalogBL.GetCatalog(product.ProductCode);
                if (productCatalog != null)
                {
                    // A CellularInterfaceNumber of 0 means no cellular elements are requested.
                    snmpProductConfigurationRequest.ProductHasCellularElements = productCatalog.CellularInterfaceNumber > 0;
                    snmpProductConfigurationRequest.ProductHasGpsElements = productCatalog.IsGpsSupported;
                }
                else
                {
                    snmpProductConfigurationRequest.ProductHasCellularElements = false;
                    snmpProductConfigurationRequest.ProductHasGpsElements = false;
                }
                snmpProductConfigurationRequests.Add(snmpProductConfigurationRequest);
            });
            return snmpProductConfigurationRequests;
        }

        /// <summary>
        /// Builds one request per cached function of every product that passes the basic filter and
        /// has no active telemetry session. While a session is active, function states come from
        /// HandleReceivedTelemetryFunctionStates instead.
        /// </summary>
        internal List<SnmpFunctionStateFetchingRequest> GetFunctionStateFetchingRequests()
        {
            var snmpFunctionStateFetchingRequests = new List<SnmpFunctionStateFetchingRequest>();
            var storedProducts = _productId2Products.Values.Where((product) =>
            {
                return !string.IsNullOrEmpty(product.Range)
                && product.IsSupported
                && !product.HasIPConflict
                && !product.IsTelemetrySessionActive
                && !product.IsDeletionInProgress;
            }).ToList();

            storedProducts.ForEach((product) =>
            {
                // A product without a cached function list, for example between a configuration
                // clear and the next configuration fetch, yields no requests.
                bool okGet = _productId2Functions.TryGetValue(product.Id, out var storedFunctions);
                if (okGet)
                {
                    storedFunctions.ForEach((function) =>
                    {
                        var snmpFunctionStateFetchingRequest = new SnmpFunctionStateFetchingRequest();
                        snmpFunctionStateFetchingRequest.ProductId = product.Id;
                        snmpFunctionStateFetchingRequest.ProductMACAddress = product.MACAddress;
                        snmpFunctionStateFetchingRequest.ProductIPAddress = product.IPAddress;
                        snmpFunctionStateFetchingRequest.ProductRange = product.Range;
                        snmpFunctionStateFetchingRequest.ProductFirmwareExtension = product.FirmwareExtension;
                        snmpFunctionStateFetchingRequest.ProductInterfaceIPAddress = product.InterfaceIPAddress;
                        snmpFunctionStateFetchingRequest.FunctionId = function.Id;
                        snmpFunctionStateFetchingRequest.FunctionIndex = function.Index;
                        snmpFunctionStateFetchingRequest.FunctionRole = function.Role;
                        snmpFunctionStateFetchingRequests.Add(snmpFunctionStateFetchingRequest);
                    });
                }
            });

            return snmpFunctionStateFetchingRequests;
        }

        /// <summary>
        /// Builds at most one GPS request per GPS-capable product without an active telemetry
        /// session, for the first cached element of type Gps. Products without cached elements or
        /// without a GPS element yield none.
        /// </summary>
        internal List<SnmpGpsElementStateFetchingRequest> GetGpsElementStateFetchingRequests()
        {
            var snmpGpsElementStateFetchingRequests = new List<SnmpGpsElementStateFetchingRequest>();
            var storedProducts = _productId2Products.Values.Where((product) =>
            {
                return !string.IsNullOrEmpty(product.Range)
                && product.IsSupported
                && !product.HasIPConflict
                && product.IsGpsSupported
                && !product.IsTelemetrySessionActive
                && !product.IsDeletionInProgress;
            }).ToList();

            storedProducts.ForEach((product) =>
            {
                bool okGet = _productId2Elements.TryGetValue(product.Id, out var storedElements);
                if (okGet)
                {
                    var storedGpsElement = storedElements.FirstOrDefault((element) => element.Type == EElementType.Gps);
                    if (storedGpsElement != null)
                    {
                        var snmpGpsElementStateFetchingRequest = new SnmpGpsElementStateFetchingRequest();
                        snmpGpsElementStateFetchingRequest.ProductId = product.Id;
                        snmpGpsElementStateFetchingRequest.ProductMACAddress = product.MACAddress;
                        snmpGpsElementStateFetchingRequest.ProductIPAddress = product.IPAddress;
                        snmpGpsElementStateFetchingRequest.ProductRange = product.Range;
                        snmpGpsElementStateFetchingRequest.ProductFirmwareExtension = product.FirmwareExtension;
                        snmpGpsElementStateFetchingRequest.ProductInterfaceIPAddress = product.InterfaceIPAddress;
                        snmpGpsElementStateFetchingRequest.GpsElementId = storedGpsElement.Id;
                        snmpGpsElementStateFetchingRequests.Add(snmpGpsElementStateFetchingRequest);
                    }
                }
            });

            return snmpGpsElementStateFetchingRequests;
        }

        /// <summary>
        /// Lists products whose telemetry setting has not been checked yet.
        /// HandleTelemetrySettingFetchingResponse sets IsTelemetrySettingChecked, and setting
        /// changes, UDAP or SNMP data changes and the end of a session reset it, which puts the
        /// product back in this list.
        /// </summary>
        internal List<SnmpRequest> GetProductTelemetrySettingStateFetchingRequests()
        {
            var storedProducts = _productId2Products.Values.Where((product) =>
            {
                return !string.IsNullOrEmpty(product.Range)
                && product.IsSupported
                && !product.HasIPConflict
                && product.IsSnmpReachable
                && product.IsTelemetrySupported
                && !product.IsTelemetrySettingChecked
                && !product.IsDeletionInProgress;
            }).ToList();

            return storedProducts.Select((product) => new SnmpRequest() { ProductId = product.Id, ProductMACAddress = product.MACAddress, ProductIPAddress = product.IPAddress, ProductRange = product.Range, ProductFirmwareExtension = product.FirmwareExtension, ProductInterfaceIPAddress = product.InterfaceIPAddress }).ToList();
        }

        /// <summary>
        /// Lists telemetry-capable products regardless of reachability and passes their
        /// compatibility and session flags, so the telemetry side can decide what to open or close.
        /// </summary>
        internal List<TelemetryRequest> GetProductTelemetrySessionHandlingRequests()
        {
            var storedProducts = _productId2Products.Values.Where((product) =>
            {
                return !string.IsNullOrEmpty(product.Range)
                && product.IsSupported
                && !product.HasIPConflict
                && product.IsTelemetrySupported
                && !product.IsDeletionInProgress;
            }).ToList();

            return storedProducts.Select((product) => new TelemetryRequest() { ProductId = product.Id, ProductIPAddress = product.IPAddress, IsTelemetrySettingCompatible = product.IsTelemetrySettingCompatible, IsTelemetrySessionActive = product.IsTelemetrySessionActive }).ToList();
        }

        /// <summary>
        /// A catalog change can add or remove support and change ranges, so every cached product is
        /// re-evaluated.
        /// </summary>
        internal void HandleCatalogListChanges()
        {
            _logger.LogDebug("CollectService : Catalog List Updated.");

            UpdateStoredProductSupports();
        }

        /// <summary>
        /// Reloads the settings and applies the switches that turned off. Discovery going from on
        /// to off marks every product UDAP-unreachable and polling going off marks every product
        /// SNMP-unreachable; every product's telemetry setting check is reset so it is checked
        /// again.
        /// </summary>
        internal void HandleOperationalSettingChanges()
        {
            _logger.LogDebug("CollectService : Operational Setting Updated.");

            // The old flags must be read before the field is replaced, otherwise the on-to-off
            // transition cannot be seen.
            bool isPreviousDiscoveryEnabled = _currentOperationalSetting.IsDiscoveringProductsEnabled;
            bool isPreviousPollingEnabled = _currentOperationalSetting.IsPollingProductsEnabled;

            _currentOperationalSetting = _operationalSettingBL.GetCurrentOperationalSetting();

            if (isPreviousDiscoveryEnabled && !_currentOperationalSetting.IsDiscoveringProductsEnabled)
            {
                // Passing false makes the final reachability false, so every product still marked
                // reachable flips and goes through HandleReachabilityChanges.
                UpdateStoredProductUdapReachabilities(_productId2Products.Keys.ToList(), false);
            }

            if (isPreviousPollingEnabled && !_currentOperationalSetting.IsPollingProductsEnabled)
            {
                UpdateStoredProductSnmpReachabilities(_productId2Products.Keys.ToList(), false);
            }

            // This only changes the cached flag; UpdateStoredProductTelemetrySettingCheckStatus
            // does not write to the database.
            UpdateStoredProductTelemetrySettingCheckStatus(_productId2Products.Keys.ToList(), false);
        }

        /// <summary>
        /// Replaces the interface list with the name and IP address of the given interfaces.
        /// </summary>
        internal void HandleInterfaceChanges(List<Interface> enabledInterfaces)
        {
            _logger.LogDebug("CollectService : interfaces Updated.");

            _currentEnabledInterfaceDatas = enabledInterfaces.Select((Interface itf) => new Allanor.WaveManager.Server.Services.Jobs.Tools.Common.InterfaceData() { IPAddress = itf.IPAddress, Name = itf.Name }).ToList();
        }

        /// <summary>
        /// Compares one discovery round, keyed by product id, with the cache: new ids are added as
        /// products, cached ids missing from the round become UDAP-unreachable, and ids present in
        /// both are checked for deletion flag, reachability and changed data. With cache {A,B,C}
        /// and round {B,C,D}, D is added, A is marked unreachable, and B and C are checked.
        /// </summary>
        internal void HandleLocalDiscoveryResponse(Dictionary<string, UdapLocalDiscoveryItem> currentLocalDiscoveredItemId2LocalDiscoveredItems)
        {
            try
            {
                // Handle detected or removed products internally
                var storedProductIds = _productId2Products.Keys.ToList();
                // The cached id list is taken before AddUdapProducts runs, so products added in
                // this round are not treated as undetected below.
                var newDetectedProductIds = currentLocalDiscoveredItemId2LocalDiscoveredItems.Keys.Except(storedProductIds, StringComparer.Ordinal).ToList();

                // Handle new udap products
                var newUdapProducts = newDetectedProductIds.Select((productId) => currentLocalDiscoveredItemId2LocalDiscoveredItems[productId]).ToList();
                if (newUdapProducts.Any())
                {
                    AddUdapProducts(newUdapProducts);
                }

                //Handle remained undetected successfully products
                var undetectedSuccessfullyProductIds = storedProductIds.Except(currentLocalDiscoveredItemId2LocalDiscoveredItems.Keys, StringComparer.Ordinal).ToList();
                if (undetectedSuccessfullyProductIds.Any())
                {
                    UpdateStoredProductUdapReachabilities(undetectedSuccessfullyProductIds, false);
                }

                // Handle previously undetected products now detected again
                var commonDetectedProductIds = storedProductIds.Intersect(currentLocalDiscoveredItemId2LocalDiscoveredItems.Keys, StringComparer.Ordinal).ToList();
                var againUdapReachableProductIds = new List<string>();
                var updatedUdapDataIds = new List<string>();
                commonDetectedProductIds.ForEach((commonProductId) =>
                {
                    bool isProductFound = _productId2Products.TryGetValue(commonProductId, out Product storedProduct);
                    if (isProductFound && storedProduct != null)
                    {
                        // ClearRemovedProduct removes a product only while this flag is set, so a
                        // product seen again before that background step reaches it stays cached.
                        if (storedProduct.IsDeletionInProgress)
                        {
                            UpdateProductDeletionFlag(storedProduct, false);
                        }
                        if (!storedProduct.IsUdapReachable)
                        {
                            againUdapReachableProductIds.Add(commonProductId);
                        }
                        if (!storedProduct.IsUdapDataEquals(currentLocalDiscoveredItemId2LocalDiscoveredItems[commonProductId]))
                        {
                            updatedUdapDataIds.Add(commonProductId);
                        }
                    }
                });
                if (againUdapReachableProductIds.Any())
                {
                    // The true value is still combined with IsDiscoveringProductsEnabled inside
                    // the update, so with discovery off nothing becomes reachable.
                    UpdateStoredProductUdapReachabilities(againUdapReachableProductIds, true);
                }

                // Update data from discovered products already known
                var updatedProductUdapDatas = updatedUdapDataIds.Select((productId) => currentLocalDiscoveredItemId2LocalDiscoveredItems[productId]).ToList();
                if (updatedProductUdapDatas.Any())
                {
                    // Products whose UDAP data differs get their fields overwritten and their
                    // configuration cleared.
                    UpdateStoredProductUdapDatas(updatedProductUdapDatas);
                }

                if (newUdapProducts.Any() || updatedUdapDataIds.Any())
                {
                    // Addresses can only have changed when products were added or their UDAP data
                    // changed, so conflicts are recomputed just in those cases.
                    CheckIPAddressesConflict();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Error during handling discovered local products, error: " + ex.Message);
            }
        }

        /// <summary>
        /// Applies one SNMP product data response. Products being deleted are ignored; no answer
        /// marks a reachable product unreachable; an answer whose UniqueId differs from the cached
        /// id flags an IP conflict; a matching answer marks the product reachable and copies
        /// changed data.
        /// </summary>
        internal void HandleProductDataFetchingResponse(SnmpProductDataFetchingResponse snmpFetchingResponse)
        {
            try
            {
                bool okGet = _productId2Products.TryGetValue(snmpFetchingResponse.ProductId, out Product storedProduct);
                if (okGet && storedProduct != null)
                {
                    if (storedProduct.IsDeletionInProgress)
                    {
                        return;
                    }
                    if (!snmpFetchingResponse.IsResponseReceived)
                    {
                        if (storedProduct.IsSnmpReachable)
                        {
                            UpdateStoredProductSnmpReachabilities(new List<string>() { storedProduct.Id }, false);
                        }
                    }
                    else
                    {
                        if (snmpFetchingResponse.UniqueId != storedProduct.Id)
                        {
                            // The device answering at this product's address reports another
                            // unique id, so the product is flagged and its data is not updated.
                            // This call writes a conflict log each time it runs.
                            UpdateStoredProductIPAddressConflict(storedProduct, true);
                        }
                        else
                        {
                            if (!storedProduct.IsSnmpReachable)
                            {
                                UpdateStoredProductSnmpReachabilities(new List<string>() { storedProduct.Id }, true);
                            }
                            // The data is copied only when it differs, which also limits the
                            // configuration clear done by UpdateStoredProductSnmpData to real
                            // changes.
                            if (!storedProduct.IsSnmpDataEquals(snmpFetchingResponse))
                            {
                                UpdateStoredProductSnmpData(storedProduct, snmpFetchingResponse);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Error during handling product data fetching response, error: " + ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds a product's configuration from a full SNMP configuration response: the old
        /// functions, elements, networks and known roaming entries are removed, then networks,
        /// elements and functions are created in that order and the product's role counts are
        /// refreshed.
        /// </summary>
        internal void HandleProductConfigurationFetchingResponse(SnmpProductConfigurationFetchingResponse snmpFetchingResponse)
        {
            try
            {
                bool okGet = _productId2Products.TryGetValue(snmpFetchingResponse.ProductId, out Product storedProduct);
                if (okGet && storedProduct != null)
                {
                    if (storedProduct.IsDeletionInProgress)
                    {
                        return;
                    }
                    // Clearing first removes the cache entries, which is why the TryAdd calls
                    // below succeed.
                    ClearProductConfiguration(snmpFetchingResponse.ProductId);

                    // Networks are created first because elements and functions copy network.Id
                    // from them.
                    var newStoredProductNetworks = AddNetworks(snmpFetchingResponse.SnmpNetworkFetchingResponse);

                    var newStoredProductElements = AddElements(snmpFetchingResponse.SnmpElementFetchingResponse, snmpFetchingResponse.SnmpCellularElementFetchingResponse, snmpFetchingResponse.SnmpGpsElementFetchingResponse, newStoredProductNetworks);
                    _ = _productId2Elements.TryAdd(snmpFetchingResponse.ProductId, newStoredProductElements);

                    var newStoredProductEthernetWiFiElements = newStoredProductElements.Where((element) => element.Type == EElementType.Ethernet || element.Type == EElementType.WiFi).ToList();
                    // Functions take their ElementId from the Ethernet and WiFi elements just
                    // created, so elements must exist before functions.
                    var newStoredProductFunctions = AddFunctions(snmpFetchingResponse.SnmpFunctionFetchingResponse, newStoredProductEthernetWiFiElements, newStoredProductNetworks);
                    _ = _productId2Functions.TryAdd(snmpFetchingResponse.ProductId, newStoredProductFunctions);

                    // Passing false clears HasNewConfiguration, taking the product out of
                    // GetProductConfigurationFetchingRequests.
                    UpdateStoredProductConfiguration(storedProduct, newStoredProductFunctions, false);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Error during handling product cofiguration fetching response, error: " + ex.Message);
            }
        }

        /// <summary>
        /// Applies one SNMP function state response to the cached function with the same id. When
        /// the device did not answer, a disconnected state is built from the stored role, channel
        /// and BSsid with both timestamps set to now, so a record is still written and the function
        /// shows as disconnected.
        /// </summary>
        internal void HandleFunctionStateFetchingResponse(SnmpFunctionStateFetchingResponse snmpFetchingResponse)
        {
            try
            {
                bool okGet = _productId2Functions.TryGetValue(snmpFetchingResponse.ProductId, out var storedFunctions);
                if (okGet)
                {
                    var storedFunction = storedFunctions.FirstOrDefault((storedFunction) => storedFunction.Id == snmpFetchingResponse.FunctionId);
                    if (storedFunction != null)
                    {
                        if (!snmpFetchingResponse.IsResponseReceived)
                        {
                            snmpFetchingResponse.SnmpFunctionState = new SnmpFunctionState();
                            snmpFetchingResponse.SnmpFunctionState.IsConnected = false;
                            snmpFetchingResponse.SnmpFunctionState.Role = storedFunction.Role;
                            snmpFetchingResponse.SnmpFunctionState.Channel = storedFunction.Channel;
                            snmpFetchingResponse.SnmpFunctionState.BSsid = storedFunction.BSsid;
                            snmpFetchingResponse.SnmpFunctionState.ReceptionDateTime_Utc = DateTime.UtcNow;
                            snmpFetchingResponse.SnmpFunctionState.ProductionDateTime_Utc = snmpFetchingResponse.SnmpFunctionState.ReceptionDateTime_Utc;
                        }

                        // Both the real and the synthesized state go through
                        // HandleFunctionStateChanges.
                        HandleFunctionStateChanges(snmpFetchingResponse.ProductId, storedFunction, new FunctionState(snmpFetchingResponse.SnmpFunctionState));
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Error during handling function state fetching response, error: " + ex.Message);
            }
        }

        /// <summary>
        /// A GPS response is applied only when an answer was received; no answer leaves the cached
        /// GPS state as it was.
        /// </summary>
        internal void HandleGpsElementStateFetchingResponse(SnmpGpsElementStateFetchingResponse snmpFetchingResponse)
        {
            try
            {
                if (snmpFetchingResponse.IsResponseReceived)
                {
                    var gpsState = new GpsState(snmpFetchingResponse.SnmpGpsElementState);
                    HandleGpsStateChanges(snmpFetchingResponse.ProductId, gpsState);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Error during handling gps element state fetching response, error: " + ex.Message);
            }
        }

        /// <summary>
        /// Marks the product's telemetry setting as checked and applies the reported setting state;
        /// products being deleted are ignored.
        /// </summary>
        internal void HandleTelemetrySettingFetchingResponse(TelemetrySettingState telemetrySettingState)
        {
            try
            {
                bool okGet = _productId2Products.TryGetValue(telemetrySettingState.ProductId, out var storedProduct);
                if (okGet && storedProduct != null)
                {
                    if (storedProduct.IsDeletionInProgress)
                    {
                        return;
                    }
                    // Set before the update so the product leaves
                    // GetProductTelemetrySettingStateFetchingRequests; it reaches the database
                    // only if the state below differs and the product is saved.
                    storedProduct.IsTelemetrySettingChecked = true;
                    UpdateStoredProductTelemetrySettingState(storedProduct, telemetrySettingState);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Error during handling product telemetry setting fetching response, error: " + ex.Message);
            }
        }

        /// <summary>
        /// Applies a telemetry session state change unless the product is being deleted.
        /// </summary>
        internal void HandleTelemetrySessionStateChanges(TelemetrySessionState telemetrySessionState)
        {
            try
            {
                bool okGet = _productId2Products.TryGetValue(telemetrySessionState.ProductId, out var storedProduct);
                if (okGet && storedProduct != null)
                {
                    if (storedProduct.IsDeletionInProgress)
                    {
                        return;
                    }
                    UpdateStoredProductTelemetrySessionState(storedProduct, telemetrySessionState);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Error during handling product telemetry session state changes, error: " + ex.Message);
            }
        }

        /// <summary>
        /// Dispatches one telemetry message to the function state, GPS, roaming, association and
        /// mesh link handlers in that order. Each handler has its own try/catch, so a failure in
        /// one does not stop the ones after it.
        /// </summary>
        internal void HandleReceivedTelemetrySessionDatas(TelemetryData telemetryData)
        {
            try
            {
                bool okGet = _productId2Products.TryGetValue(telemetryData.ProductId, out var storedProduct);
                if (okGet && storedProduct != null)
                {
                    if (storedProduct.IsDeletionInProgress)
                    {
                        return;
                    }
                    HandleReceivedTelemetryFunctionStates(telemetryData.ProductId, telemetryData.TelemetryFunctionStates);
                    HandleReceivedTelemetryGpsStates(telemetryData.ProductId, telemetryData.TelemetryGpsStates);
                    HandleReceivedTelemetryRoamingDatas(telemetryData.ProductId, telemetryData.TelemetryRoamingDatas);
                    HandleReceivedTelemetryAssociations(telemetryData.ProductId, telemetryData.TelemetryAssociations);
                    HandleReceivedTelemetryMeshLinks(telemetryData.ProductId, telemetryData.TelemetryMeshLinks);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Error during handling product telemetry session data response, error: " + ex.Message);
            }
        }

        /// <summary>
        /// Applies telemetry function states oldest first by reception time, so the newest state is
        /// the one left on the cached function. Telemetry states are matched to functions by Name,
        /// while SNMP responses match by function id.
        /// </summary>
        internal void HandleReceivedTelemetryFunctionStates(string productId, List<TelemetryFunctionState> telemetryFunctionStates)
        {
            try
            {
                telemetryFunctionStates.OrderBy((telemetryFunctionState) => telemetryFunctionState.ReceptionDateTime_Utc).ToList().ForEach((telemetryFunctionState) =>
                {
                    bool okGet = _productId2Functions.TryGetValue(productId, out var storedFunctions);
                    if (okGet)
                    {
                        var storedFunction = storedFunctions.FirstOrDefault((storedFunction) => storedFunction.Name == telemetryFunctionState.Name);
                        if (storedFunction != null)
                        {
                            HandleFunctionStateChanges(productId, storedFunction, new FunctionState(telemetryFunctionState));
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                _logger.LogError("Error during handling product telemetry session function states, error: " + ex.Message);
            }
        }

        /// <summary>
        /// Applies telemetry GPS states oldest first by reception time through the same path as
        /// SNMP GPS responses.
        /// </summary>
        internal void HandleReceivedTelemetryGpsStates(string productId, List<TelemetryGpsState> telemetryGpsStates)
        {
            try
            {
                telemetryGpsStates.OrderBy((telemetryGpsState) => telemetryGpsState.ReceptionDateTime_Utc).ToList().ForEach((telemetryGpsState) =>
                {
                    var gpsState = new GpsState(telemetryGpsState);
                    HandleGpsStateChanges(productId, gpsState);
                });
            }
            catch (Exception ex)
            {
                _logger.LogError("Error during handling product telemetry gps datas, error: " + ex.Message);
            }
        }

        /// <summary>
        /// Turns telemetry roaming entries into RoamingRecord rows.
        /// HandleKnownTelemetryRoamingDatas first appends synthesized LostAssociation entries to
        /// the same list; the combined list is then sorted by production time, matched to functions
        /// by Name and saved in one batch.
        /// </summary>
        internal void HandleReceivedTelemetryRoamingDatas(string productId, List<TelemetryFunctionState>? telemetryRoamingRecords)
        {
            try
            {
                // Must run before the sort below, since it adds the LostAssociation entries to
                // telemetryRoamingRecords.
                HandleKnownTelemetryRoamingDatas(productId, telemetryRoamingRecords);
                List<RoamingRecord> roamingRecords = new List<RoamingRecord>();
                telemetryRoamingRecords.OrderBy((telemetryFunctionState) => telemetryFunctionState.ProductionDateTime_Utc).ToList().ForEach((telemetryRoamingRecord) =>
                {
                    bool okGet = _productId2Functions.TryGetValue(productId, out var storedFunctions);
                    if (okGet)
                    {
                        var storedFunction = storedFunctions.FirstOrDefault((storedFunction) => storedFunction.Name == telemetryRoamingRecord.Name);
                        if (storedFunction != null)
                        {

                            // Entries whose Name matches no cached function are dropped;
                            // LostAssociation records carry no signal or noise values.
                            roamingRecords.Add(new RoamingRecord()
                            {
                                Type = telemetryRoamingRecord.RoamingType,
                                BSsid = telemetryRoamingRecord.BSsid,
                                Signal_dBm = telemetryRoamingRecord.RoamingType == ERoamingType.LostAssociation ? null : telemetryRoamingRecord.Signal_dBm,
                                Noise = telemetryRoamingRecord.RoamingType == ERoamingType.LostAssociation ? null : telemetryRoamingRecord.Noise,
                                Channel = telemetryRoamingRecord.Channel,
                                InterfaceName = telemetryRoamingRecord.Name,
                                ProductionDateTime_Utc = telemetryRoamingRecord.ProductionDateTime_Utc,
                                ReceptionDateTime_Utc = telemetryRoamingRecord.ReceptionDateTime_Utc,
                                ProductId = productId,
                                FunctionId = storedFunction.Id
                            });
                        }
                    }
                });
                // Nothing is written when no entry matched a function.
                if (roamingRecords.Any())
                {
                    SaveRoamingRecords(roamingRecords);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Error during handling product telemetry roaming datas, error: " + ex.Message);
            }
        }

        /// <summary>
        /// Swaps in the newest association list for the product. The old list is cleared, so code
        /// still holding it sees it empty; the new list is stored by reference and may be null.
        /// </summary>
        internal void HandleReceivedTelemetryAssociations(string productId, List<TelemetryFunctionState>? currentTelemetryAssociations)
        {
            try
            {
                bool okRemoveCachedAssociation = _productId2CurrentTelemetryAssociations.TryRemove(productId, out var cachedTelemetryAssociations);
                if (okRemoveCachedAssociation && cachedTelemetryAssociations != null)
                {
                    cachedTelemetryAssociations.Clear();
                }
                _productId2CurrentTelemetryAssociations.TryAdd(productId, currentTelemetryAssociations);
            }
            catch (Exception ex)
            {
                _logger.LogError("Error during handling product telemetry associations, error: " + ex.Message);
            }
        }

        /// <summary>
        /// Swaps in the newest mesh link list the same way as the associations; the old list is
        /// cleared and the new one, possibly null, is stored by reference.
        /// </summary>
        internal void HandleReceivedTelemetryMeshLinks(string productId, List<TelemetryMeshLinkData>? currentTelemetryMeshLinkDatas)
        {
            try
            {
                bool okRemoveCachedMeshLink = _productId2CurrentTelemetryMeshLinks.TryRemove(productId, out var cachedTelemetryMeshLinks);
                if (okRemoveCachedMeshLink && cachedTelemetryMeshLinks != null)
                {
                    cachedTelemetryMeshLinks.Clear();
                }
                _productId2CurrentTelemetryMeshLinks.TryAdd(productId, currentTelemetryMeshLinkDatas);
            }
            catch (Exception ex)
            {
                _logger.LogError("Error during handling product telemetry mesh links, error: " + ex.Message);
            }
        }

        /// <summary>
        /// Saves the function's new state when it differs, writes a history record for every call
        /// even when nothing changed, and for a connected function of a product not being deleted
        /// lets AlarmService check the signal.
        /// </summary>
        private void HandleFunctionStateChanges(string productId, Function storedFunction, FunctionState functionState)
        {
            // Skipping the update on an equal state avoids a database write; the record below is
            // written regardless.
            if (!storedFunction.FunctionStateEquals(functionState))
            {
                UpdateFunctionState(storedFunction, functionState);
            }

            AddFunctionRecord(productId, storedFunction.Id, functionState);

            if (storedFunction.IsConnected)
            {
                bool okGet = _productId2Products.TryGetValue(productId, out var storedProduct);
                if (okGet && storedProduct != null)
                {
                    if (storedProduct.IsDeletionInProgress)
                    {
                        // This return only skips the signal alarm; the state and the record have
                        // already been written.
                        return;
                    }
                    HandleFunctionSignalChanges(storedProduct, storedFunction);
                }
            }
        }

        /// <summary>
        /// Applies a GPS state to the product's first GPS element. On a change the element and the
        /// product's coordinates are updated; a valid fix is recorded even when unchanged.
        /// </summary>
        private void HandleGpsStateChanges(string productId, GpsState gpsState)
        {
            bool okGetElements = _productId2Elements.TryGetValue(productId, out var storedElements);
            if (okGetElements)
            {
                // The first element of type Gps is cast to GpsElement; AddElements creates GPS
                // entries as GpsElement.
                var storedGpsElement = (GpsElement)storedElements.FirstOrDefault((storedElement) => storedElement.Type == EElementType.Gps);
                if (storedGpsElement != null)
                {
                    if (!storedGpsElement.GpsElementStateEquals(gpsState))
                    {
                        UpdateGpsElementState(storedGpsElement, gpsState);
                        bool okGetProduct = _productId2Products.TryGetValue(productId, out var storedProduct);
                        if (okGetProduct && storedProduct != null)
                        {
                            if (storedProduct.IsDeletionInProgress)
                            {
                                // The return leaves the method, so for a product being deleted
                                // whose state changed no GPS record is written; an unchanged state
                                // still reaches AddGpsRecord.
                                return;
                            }
                            UpdateStoredProductGpsState(storedProduct, gpsState);
                        }
                    }

                    if (gpsState.IsGpsDataValid)
                    {
                        AddGpsRecord(productId, storedGpsElement.Id, gpsState);
                    }
                }
            }
        }

        /// <summary>
        /// Compares telemetry roaming entries with the BSsids already known for the product, group
        /// by group of equal production time. A known BSsid missing from a group yields a
        /// LostAssociation entry stamped with that group's production time and the first entry's
        /// reception time, and BSsids not yet known are added. With known {X,Y} and a group {Y,Z},
        /// X yields a LostAssociation and Z is added, leaving {X,Y,Z}.
        /// </summary>
        private void HandleKnownTelemetryRoamingDatas(string productId, List<TelemetryFunctionState> newTelemetryRoamingRecords)
        {
            // GroupBy keeps groups in order of first appearance in the input, not sorted by time.
            var groupedNewTelemetryRoamingRecords = newTelemetryRoamingRecords.GroupBy((telemetryRoamingRecord) => telemetryRoamingRecord.ProductionDateTime_Utc);
            var lostAssociationTelemetryRoamingRecords = new List<TelemetryFunctionState>();
            foreach (var newTelemetryRoamingRecordGroup in groupedNewTelemetryRoamingRecords)
            {
                bool okGet = _productId2KnownTelemetryRoamingRecords.TryGetValue(productId, out var knownTelemetryRoamingRecords);
                if (okGet)
                {
                    var lostTelemetryRoamingRecords = knownTelemetryRoamingRecords.Where((knownTelemetryRoamingRecord) => !newTelemetryRoamingRecordGroup.Any((newTelemetryRoamingRecord) => newTelemetryRoamingRecord.BSsid == knownTelemetryRoamingRecord.BSsid)).ToList();
                    foreach (var lostTelemetryRoamingRecord in lostTelemetryRoamingRecords)
                    {
                        lostAssociationTelemetryRoamingRecords.Add(new TelemetryFunctionState() { RoamingType = ERoamingType.LostAssociation, Role = lostTelemetryRoamingRecord.Role, BSsid = lostTelemetryRoamingRecord.BSsid, Name = lostTelemetryRoamingRecord.Name, Channel = lostTelemetryRoamingRecord.Channel, ProductionDateTime_Utc = newTelemetryRoamingRecordGroup.Key, ReceptionDateTime_Utc = newTelemetryRoamingRecordGroup.First().ReceptionDateTime_Utc });
                    }

                    var brandNewTelemetryRoamingRecords = newTelemetryRoamingRecordGroup.Where((newTelemetryRoamingRecord) => !knownTelemetryRoamingRecords.Any((knownTelemetryRoamingRecord) => knownTelemetryRoamingRecord.BSsid == newTelemetryRoamingRecord.BSsid)).ToList();
                    // Entries are added to the known list here; the list is dropped as a whole
                    // only by ClearProductConfiguration.
                    knownTelemetryRoamingRecords.AddRange(brandNewTelemetryRoamingRecords);
                }
                else
                {
                    // For a product with no known list, the first group becomes the known set and
                    // produces no LostAssociation entries.
                    knownTelemetryRoamingRecords = new List<TelemetryFunctionState>();
                    knownTelemetryRoamingRecords.AddRange(newTelemetryRoamingRecordGroup);
                    _ = _productId2KnownTelemetryRoamingRecords.TryAdd(productId, knownTelemetryRoamingRecords);
                }
            }
            if (lostAssociationTelemetryRoamingRecords.Any())
            {
                // The synthesized entries go into the caller's list, which
                // HandleReceivedTelemetryRoamingDatas then sorts with the rest.
                newTelemetryRoamingRecords.AddRange(lostAssociationTelemetryRoamingRecords);
            }
        }

        /// <summary>
        /// Writes a batch of roaming records in a new scope; a failure is logged and the records
        /// are lost.
        /// </summary>
        internal void SaveRoamingRecords(List<RoamingRecord> roamingRecords)
        {
            try
            {
                using (var scope = _rootServiceProvider.CreateScope())
                {
                    var productRecordBL = scope.ServiceProvider.GetService<ProductRecordBL>();
                    productRecordBL.AddMultipleRoamingRecords(roamingRecords);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("CollectService : Cannot save new roaming data, error: " + ex.Message);
            }
        }

        /// <summary>
        /// Saves roaming records derived from syslog only for a known product that is not being
        /// deleted and has no active telemetry session, so while a session runs roaming data comes
        /// from telemetry alone.
        /// </summary>
        internal void AddSyslogRoamingRecords(string productId, List<RoamingRecord> roamingRecords)
        {
            bool okGet = _productId2Products.TryGetValue(productId, out var storedProduct);
            if (okGet && storedProduct != null && !storedProduct.IsDeletionInProgress && !storedProduct.IsTelemetrySessionActive)
            {
                SaveRoamingRecords(roamingRecords);
            }
        }

        /// <summary>
        /// The returned products are the cached instances, so changes to them change the cache.
        /// </summary>
        internal IEnumerable<Product> GetAllProducts()
        {
            return _productId2Products.Values;
        }

        /// <summary>
        /// Returns null for an unknown id.
        /// </summary>
        internal Product? GetProduct(string productId)
        {
            _ = _productId2Products.TryGetValue(productId, out Product product);
            return product;
        }

        /// <summary>
        /// Returns the id of the first product found with that IP address, or an empty string, not
        /// null, when none matches. With several products on the same address, whichever is
        /// enumerated first wins.
        /// </summary>
        internal string? GetProductIdFromIPAddress(string productIPAddress)
        {
            var product = _productId2Products.Values.Where(product => product.IPAddress == productIPAddress).FirstOrDefault();
            return product?.Id ?? "";
        }

        /// <summary>
        /// Validates a cached product; returns false for an unknown id or when validation throws.
        /// </summary>
        internal bool ValidateCacheProduct(string productId)
        {
            bool isSuccess = false;
            try
            {
                bool okGetStoredProduct = _productId2Products.TryGetValue(productId, out Product storedProduct);
                if (okGetStoredProduct && storedProduct != null)
                {
                    ValidateStoredProduct(storedProduct);
                    isSuccess = true;
                }
            }
            catch (Exception ex)
            {
                isSuccess = false;
                _logger.LogError("CollectService : Cannot validate cache product, error: " + ex.Message);
            }
            return isSuccess;
        }

        /// <summary>
        /// Starts deletion of a cached product: the deletion flag is set and saved, then the record
        /// clearing and final removal are handed to a background task. True means deletion started,
        /// not that it finished.
        /// </summary>
        internal bool RemoveCacheProduct(string productId)
        {
            bool isSuccess = false;
            try
            {
                var okGetStoredProduct = _productId2Products.TryGetValue(productId, out Product storedProduct);
                if (okGetStoredProduct && storedProduct != null)
                {
                    // Taken before the flag is set and passed to every clearing step as their
                    // cutoff.
                    DateTime productDeletionDateTime_Utc = DateTime.UtcNow;
                    UpdateProductDeletionFlag(storedProduct, true);
                    // The returned task is not awaited, so this method returns as soon as the work
                    // is queued.
                    ClearBigProductDataAsync(productId, productDeletionDateTime_Utc);
                    isSuccess = true;
                }
            }
            catch (Exception ex)
            {
                isSuccess = false;
                _logger.LogError("CollectService : Cannot remove cache product, error: " + ex.Message);
            }
            return isSuccess;
        }

        /// <summary>
        /// A product is supported when the catalog has an entry for its product code.
        /// </summary>
        private bool IsProductCatalogSupported(Product product)
        {
            return _catalogBL.GetCatalog(product.ProductCode) != null;
        }

        private bool IsUdapProductCatalogSupported(UdapLocalDiscoveryItem udapProduct)
        {
            return _catalogBL.GetCatalog(udapProduct.ProductCode) != null;
        }

        /// <summary>
        /// Firmware support is decided by the catalog from the firmware id.
        /// </summary>
        private bool IsUdapProductFirmwareSupported(UdapLocalDiscoveryItem udapProduct)
        {
            return _catalogBL.IsFirmwareSupported(udapProduct.FirmwareId);
        }

        /// <summary>
        /// Adds new products to the cache and, for each one actually added, saves it and raises the
        /// new-product alarm and logs. An id already cached makes TryAdd fail, so that product is
        /// neither saved nor announced.
        /// </summary>
        private void SaveProducts(List<Product> products)
        {
            try
            {
                using (var scope = _rootServiceProvider.CreateScope())
                {
                    var productBL = scope.ServiceProvider.GetService<ProductBL>();
                    products.ForEach((Product product) =>
                    {
                        bool okAdd = _productId2Products.TryAdd(product.Id, product);
                        if (okAdd)
                        {
                            productBL.AddProduct(product);
                            HandleNewProductChanges(product);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("CollectService : Cannot save new discovered products, error: " + ex.Message);
            }
        }

        /// <summary>
        /// Starts deletion for each given product id; failures inside RemoveCacheProduct are logged
        /// there and return false.
        /// </summary>
        private void RemoveProducts(List<string> changedProductIds)
        {
            try
            {
                using (var scope = _rootServiceProvider.CreateScope())
                {
                    var productBL = scope.ServiceProvider.GetService<ProductBL>();
                    changedProductIds.ForEach((productId) =>
                    {
                        _ = RemoveCacheProduct(productId);
                    });
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("CollectService : Cannot remove products, error: " + ex.Message);
            }
        }

        /// <summary>
        /// Creates Product entries from newly discovered UDAP items with supported firmware; items
        /// with unsupported firmware are dropped. Cached products being replaced by such an item
        /// are deleted first, then the new products are saved.
        /// </summary>
        private void AddUdapProducts(List<UdapLocalDiscoveryItem> newUdapProducts)
        {
            var newProducts = new List<Product>();
            var changedProductIds = new List<string>();

            newUdapProducts.ForEach((UdapLocalDiscoveryItem udapProduct) =>
            {
                if (IsUdapProductFirmwareSupported(udapProduct))
                {
                    // Handle changed products (including the case where the storedProduct.MACAddress != udapProduct.MACAddress
                    if (udapProduct.ProductCode == 0 && !string.IsNullOrEmpty(udapProduct.MACAddress))
                    {
                        // For an item with product code 0 and a MAC address, a cached product
                        // owning an element with that MAC is treated as the same device under
                        // another id and queued for deletion.
                        var oldProductId = GetProdcutIdFromElementMacAddress(udapProduct.MACAddress);
                        if (!string.IsNullOrEmpty(oldProductId))
                        {
                            changedProductIds.Add(oldProductId);
                        }
                    }

                    // Handle new products
                    var productRange = _catalogBL.GetCatalog(udapProduct.ProductCode)?.Range ?? "";
                    var isProductTelemetrySupported = _catalogBL.DoesProductSupportTelemetry(udapProduct.ProductCode, udapProduct.FirmwareVersion);
                    var isProductGpsSupported = _catalogBL.DoesProductSupportGps(udapProduct.ProductCode);

                    newProducts.Add(new Product()
                    {
                        Id = udapProduct.Id,
                        MACAddress = udapProduct.MACAddress,
                        Description = udapProduct.Description,
                        FirmwareId = udapProduct.FirmwareId,
                        FirmwareName = udapProduct.FirmwareName,
                        FirmwareVersion = udapProduct.FirmwareVersion,
                        FirmwareExtension = udapProduct.FirmwareExtension,
                        ProductCode = udapProduct.ProductCode,
                        InterfaceIPAddress = udapProduct.InterfaceIPAddress,
                        InterfaceName = udapProduct.InterfaceName,
                        IsSupported = IsUdapProductCatalogSupported(udapProduct),
                        IsUdapReachable = true,
                        IsSnmpReachable = false,
                        IPAddress = udapProduct.IPAddress,
                        IPGateway = udapProduct.IPGateway,
                        IPMask = udapProduct.IPMask,
                        IsDhcpEnabled = udapProduct.IsDhcpEnabled,
                        IsGpsSupported = isProductGpsSupported,
                        Range = productRange,
                        IsNew = !_currentOperationalSetting.IsAutoValidationEnabled,
                        IsConfigurationHashValid = true,
                        AccessPointFunctionsNumber = null,
                        AdhocFunctionsNumber = null,
                        MeshFunctionsNumber = null,
                        InfraClientFunctionsNumber = null,
                        HasNewConfiguration = !string.IsNullOrEmpty(productRange),
                        DetectionDateTime_Utc = DateTime.UtcNow,
                        DiscoveryDateTime_Utc = DateTime.UtcNow,
                        IsTelemetrySupported = isProductTelemetrySupported,
                        IsTelemetrySettingChecked = false,
                        IsTelemetrySettingCompatible = false,
                        IsTelemetrySettingValid = false,
                        IsTelemetrySessionActive = false,
                    });
                }
            });

            // Removal runs before saving so the old and new entries for the same device are not
            // both active.
            RemoveProducts(changedProductIds);
            SaveProducts(newProducts);
        }

        /// <summary>
        /// Persists changed products in one call; an empty list returns without opening a scope.
        /// Errors are logged, so the cache can hold values the database did not receive.
        /// </summary>
        private void UpdateStoredProducts(List<Product> storedProducts)
        {
            try
            {
                if (storedProducts.Any())
                {
                    using (var scope = _rootServiceProvider.CreateScope())
                    {
                        var productBL = scope.ServiceProvider.GetService<ProductBL>();
                        productBL.UpdateMultipleProducts(storedProducts);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("CollectService : Cannot update products, error: " + ex.Message);
            }
        }

        /// <summary>
        /// Re-reads support and range from the catalog for every cached product and saves the ones
        /// whose support or range changed. A product whose catalog entry disappeared becomes
        /// unsupported with an empty range and drops out of every request list.
        /// </summary>
        private void UpdateStoredProductSupports()
        {
            var updatedStoredProducts = new List<Product>();

            _productId2Products.Values.ToList().ForEach((storedProduct) =>
            {
                var isCatalogListSupported = IsProductCatalogSupported(storedProduct);
                var newCatalogRange = _catalogBL.GetCatalog(storedProduct.ProductCode)?.Range ?? "";
                if ((storedProduct.IsSupported != isCatalogListSupported) || (storedProduct.Range != newCatalogRange))
                {
                    storedProduct.IsSupported = isCatalogListSupported;
                    storedProduct.Range = newCatalogRange;
                    updatedStoredProducts.Add(storedProduct);
                }
            });

            UpdateStoredProducts(updatedStoredProducts);
        }

        /// <summary>
        /// Copies fresh UDAP data into cached products. When firmware or configuration data
        /// differs, the configuration hash is invalidated, role counts are reset, a configuration
        /// fetch is requested if the product has a range, and alarms and logs are raised; the other
        /// fields are overwritten in every case.
        /// </summary>
        private void UpdateStoredProductUdapDatas(List<UdapLocalDiscoveryItem> newProductUdapDatas)
        {
            var updatedStoredProducts = new List<Product>();
            var storedProductsToClear = new List<Product>();

            newProductUdapDatas.ForEach((newProductUdapData) =>
            {
                var isStoredProductFound = _productId2Products.TryGetValue(newProductUdapData.Id, out var storedProduct);
                if (isStoredProductFound && storedProduct != null)
                {
                    // This range only decides HasNewConfiguration; storedProduct.Range itself is
                    // left as it is.
                    var newProductRange = _catalogBL.GetCatalog(newProductUdapData.ProductCode)?.Range ?? "";
                    if (!storedProduct.IsUdapFirmwareDataEquals(newProductUdapData) || !storedProduct.IsUdapConfigurationEquals(newProductUdapData))
                    {
                        storedProduct.HasNewConfiguration = !string.IsNullOrEmpty(newProductRange);
                        storedProduct.IsConfigurationHashValid = false;
                        storedProduct.AccessPointFunctionsNumber = null;
                        storedProduct.AdhocFunctionsNumber = null;
                        storedProduct.MeshFunctionsNumber = null;
                        storedProduct.InfraClientFunctionsNumber = null;
                        storedProductsToClear.Add(storedProduct);
                        // Runs before the fields below are overwritten, so the comparisons and log
                        // messages still see the old firmware version.
                        HandleUdapDataChanges(storedProduct, newProductUdapData);
                    }

                    var isProductTelemetrySupported = _catalogBL.DoesProductSupportTelemetry(newProductUdapData.ProductCode, newProductUdapData.FirmwareVersion);
                    var isProductGpsSupported = _catalogBL.DoesProductSupportGps(newProductUdapData.ProductCode);

                    storedProduct.MACAddress = newProductUdapData.MACAddress;
                    storedProduct.Description = newProductUdapData.Description;
                    storedProduct.FirmwareId = newProductUdapData.FirmwareId;
                    storedProduct.FirmwareName = newProductUdapData.FirmwareName;
                    storedProduct.FirmwareVersion = newProductUdapData.FirmwareVersion;
                    storedProduct.FirmwareExtension = newProductUdapData.FirmwareExtension;
                    storedProduct.ProductCode = newProductUdapData.ProductCode;
                    storedProduct.InterfaceIPAddress = newProductUdapData.InterfaceIPAddress;
                    storedProduct.InterfaceName = newProductUdapData.InterfaceName;
                    // An empty discovered IP address keeps the cached one.
                    if (!string.IsNullOrEmpty(newProductUdapData.IPAddress))
                    {
                        storedProduct.IPAddress = newProductUdapData.IPAddress;
                    }
                    storedProduct.IPGateway = newProductUdapData.IPGateway;
                    storedProduct.IPMask = newProductUdapData.IPMask;
                    storedProduct.IsDhcpEnabled = newProductUdapData.IsDhcpEnabled;
                    storedProduct.DetectionDateTime_Utc = DateTime.UtcNow;
                    storedProduct.IsGpsSupported = isProductGpsSupported;
                    storedProduct.IsTelemetrySupported = isProductTelemetrySupported;
                    // Reset so the telemetry setting is checked again after the data change.
                    storedProduct.IsTelemetrySettingChecked = false;

                    updatedStoredProducts.Add(storedProduct);
                }
            });

            // Configuration is cleared after the loop, for the products whose firmware or
            // configuration changed.
            storedProductsToClear.ForEach((updatedProduct) =>
            {
                ClearProductConfiguration(updatedProduct.Id);
            });

            UpdateStoredProducts(updatedStoredProducts);
        }

        /// <summary>
        /// Applies changed SNMP product data. Alarms and logs run first against the old values,
        /// then the fields are overwritten, a configuration fetch is requested when the product has
        /// a range, the hash is handled, and the old configuration is cleared before saving.
        /// </summary>
        private void UpdateStoredProductSnmpData(Product storedProduct, SnmpProductDataFetchingResponse snmpFetchingResponse)
        {
            var updatedProducts = new List<Product>();

            // Handle changes
            HandleSnmpDataChanges(storedProduct, snmpFetchingResponse);

            var doesProductSupportHashConfiguration = _catalogBL.DoesProductSupportHashConfiguration(storedProduct.ProductCode);
            var doesProductSupportGps = _catalogBL.DoesProductSupportGps(storedProduct.ProductCode);
            var doesProductSupportTelemetry = _catalogBL.DoesProductSupportTelemetry(storedProduct.ProductCode, snmpFetchingResponse.FirmwareVersion);

            storedProduct.Description = snmpFetchingResponse.Description;
            storedProduct.SerialNumber = snmpFetchingResponse.SerialNumber;
            storedProduct.FirmwareId = snmpFetchingResponse.FirmwareId;
            storedProduct.FirmwareName = snmpFetchingResponse.FirmwareName;
            storedProduct.FirmwareVersion = snmpFetchingResponse.FirmwareVersion;
            storedProduct.FirmwareExtension = snmpFetchingResponse.FirmwareExtension;
            storedProduct.DetectionDateTime_Utc = DateTime.UtcNow;
            // Setting this makes GetProductConfigurationFetchingRequests pick the product up
            // again.
            storedProduct.HasNewConfiguration = !string.IsNullOrEmpty(storedProduct.Range);
            storedProduct.IsGpsSupported = doesProductSupportGps;
            storedProduct.IsTelemetrySupported = doesProductSupportTelemetry;
            storedProduct.IsTelemetrySettingChecked = false;


            // External Snmp Wifi Scan device does not support hash configuration
            if (!doesProductSupportHashConfiguration || !string.IsNullOrEmpty(storedProduct.ConfigurationHash))
            {
                // Handle needed changes before modifiying hash
                storedProduct.IsConfigurationHashValid = false;
                storedProduct.AccessPointFunctionsNumber = null;
                storedProduct.AdhocFunctionsNumber = null;
                storedProduct.MeshFunctionsNumber = null;
                storedProduct.InfraClientFunctionsNumber = null;
            }
            // On a product that supports hashes and had no hash yet, the first hash is stored
            // without invalidating the configuration; otherwise validity and role counts were
            // reset just above.
            storedProduct.ConfigurationHash = snmpFetchingResponse.ConfigurationHash;

            updatedProducts.Add(storedProduct);

            // Removes cached and stored functions, elements and networks, so function-state
            // requests for this product yield nothing until the configuration is fetched again.
            ClearProductConfiguration(storedProduct.Id);

            UpdateStoredProducts(updatedProducts);
        }

        /// <summary>
        /// Sets UDAP reachability for the given products, combined with the discovery switch: with
        /// discovery disabled, true becomes false. Only products whose value changes are handled
        /// and saved; one removed by HandleReachabilityChanges is not saved here.
        /// </summary>
        private void UpdateStoredProductUdapReachabilities(List<string> storedProductIds, bool isReachable)
        {
            var updatedStoredProducts = new List<Product>();

            storedProductIds.ForEach((storedProductId) =>
            {
                var isStoredProductFound = _productId2Products.TryGetValue(storedProductId, out var storedProduct);
                bool finalIsReachable = isReachable && _currentOperationalSetting.IsDiscoveringProductsEnabled;
                if (isStoredProductFound && storedProduct != null && storedProduct.IsUdapReachable != finalIsReachable)
                {
                    // Captured before the change so HandleReachabilityChanges can tell whether
                    // detection itself flipped.
                    bool isPreviouslyDetected = storedProduct.IsDetected;

                    storedProduct.IsUdapReachable = finalIsReachable;

                    bool willBeDeleted = false;
                    HandleReachabilityChanges(storedProduct, isPreviouslyDetected, out willBeDeleted);
                    if (!willBeDeleted)
                    {
                        updatedStoredProducts.Add(storedProduct);
                    }
                }
            });

            UpdateStoredProducts(updatedStoredProducts);
        }

        /// <summary>
        /// SNMP counterpart of UpdateStoredProductUdapReachabilities, combined with the polling
        /// switch instead of discovery.
        /// </summary>
        private void UpdateStoredProductSnmpReachabilities(List<string> storedProductIds, bool isReachable)
        {
            var updatedStoredProducts = new List<Product>();

            storedProductIds.ForEach((storedProductId) =>
            {
                var isStoredProductFound = _productId2Products.TryGetValue(storedProductId, out var storedProduct);
                bool finalIsReachable = isReachable && _currentOperationalSetting.IsPollingProductsEnabled;
                if (isStoredProductFound && storedProduct != null && storedProduct.IsSnmpReachable != finalIsReachable)
                {
                    bool isPreviouslyDetected = storedProduct.IsDetected;

                    storedProduct.IsSnmpReachable = finalIsReachable;

                    bool willBeDeleted = false;
                    HandleReachabilityChanges(storedProduct, isPreviouslyDetected, out willBeDeleted);
                    if (!willBeDeleted)
                    {
                        updatedStoredProducts.Add(storedProduct);
                    }
                }
            });

            UpdateStoredProducts(updatedStoredProducts);
        }

        /// <summary>
        /// Changes the cached flag only; nothing is written to the database here.
        /// </summary>
        private void UpdateStoredProductTelemetrySettingCheckStatus(List<string> storedProductIds, bool isTelemetrySettingChecked)
        {
            storedProductIds.ForEach((storedProductId) =>
            {
                var isStoredProductFound = _productId2Products.TryGetValue(storedProductId, out var storedProduct);
                if (isStoredProductFound && storedProduct != null)
                {
                    storedProduct.IsTelemetrySettingChecked = isTelemetrySettingChecked;
                }
            });
        }

        /// <summary>
        /// Sets the IP conflict flag, writes the matching conflict log and saves the product; the
        /// log is written on every call.
        /// </summary>
        private void UpdateStoredProductIPAddressConflict(Product storedProduct, bool hasIPAddressConflict)
        {
            var updatedProducts = new List<Product>();

            storedProduct.HasIPConflict = hasIPAddressConflict;

            updatedProducts.Add(storedProduct);

            AddIPConflictWmlogs(storedProduct);

            UpdateStoredProducts(updatedProducts);
        }

        /// <summary>
        /// Sets or clears the deletion flag and saves it. The "Product deleted" log is written
        /// before the flag changes, including when HandleLocalDiscoveryResponse clears the flag.
        /// </summary>
        private void UpdateProductDeletionFlag(Product storedProduct, bool isProductDeletionInProgress)
        {
            var updatedStoredProducts = new List<Product>();

            AddDeletionWmlogs(storedProduct);

            storedProduct.IsDeletionInProgress = isProductDeletionInProgress;

            updatedStoredProducts.Add(storedProduct);

            UpdateStoredProducts(updatedStoredProducts);
        }

        /// <summary>
        /// Marks a product as validated: IsNew false and configuration hash valid, then saved.
        /// </summary>
        internal void ValidateStoredProduct(Product storedProduct)
        {
            var updatedStoredProducts = new List<Product>();

            // The log must be written before the flags change, since AddValidationWmlogs reads
            // IsConfigurationHashValid and IsNew to pick its message.
            AddValidationWmlogs(storedProduct);

            storedProduct.IsNew = false;
            storedProduct.IsConfigurationHashValid = true;

            updatedStoredProducts.Add(storedProduct);

            UpdateStoredProducts(updatedStoredProducts);
        }

        /// <summary>
        /// Sets HasNewConfiguration and, when a function list is given, counts functions per role.
        /// Access points include single and dual band roles; with functions of roles AP, AP dual
        /// band and mesh, AccessPointFunctionsNumber is 2 and MeshFunctionsNumber is 1. A null list
        /// leaves the counts as they were.
        /// </summary>
        private void UpdateStoredProductConfiguration(Product storedProduct, List<Function>? storedFunctions, bool hasNewConfiguration)
        {
            var updatedStoredProducts = new List<Product>();

            storedProduct.HasNewConfiguration = hasNewConfiguration;

            if (storedFunctions is not null)
            {
                storedProduct.AccessPointFunctionsNumber = storedFunctions.Count(f => f.Role == ETypeRole.Station_AP_802_11 || f.Role == ETypeRole.Station_AP_802_11_Dual_Band);
                storedProduct.AdhocFunctionsNumber = storedFunctions.Count(f => f.Role == ETypeRole.Station_ADHoc_802_11);
                storedProduct.MeshFunctionsNumber = storedFunctions.Count(f => f.Role == ETypeRole.Station_Mesh_802_11_MPath);
                storedProduct.InfraClientFunctionsNumber = storedFunctions.Count(f => f.Role == ETypeRole.Station_Infra_Client_802_11);
            }

            updatedStoredProducts.Add(storedProduct);

            UpdateStoredProducts(updatedStoredProducts);
        }

        /// <summary>
        /// Copies a changed telemetry setting state; an incompatible setting also marks the session
        /// inactive. HandleTelemetrySettingStateChanges runs whether or not the state changed, so
        /// the log and a possible automatic update happen on every response.
        /// </summary>
        private void UpdateStoredProductTelemetrySettingState(Product storedProduct, TelemetrySettingState telemetrySettingState)
        {
            var updatedStoredProducts = new List<Product>();

            if (!storedProduct.IsTelemetrySettingStateEquals(telemetrySettingState))
            {
                storedProduct.IsTelemetrySettingCompatible = telemetrySettingState.IsTelemetrySettingCompatible;
                storedProduct.IsTelemetrySettingValid = telemetrySettingState.IsTelemetrySettingValid;
                if (!storedProduct.IsTelemetrySettingCompatible)
                {
                    storedProduct.IsTelemetrySessionActive = false;
                }

                updatedStoredProducts.Add(storedProduct);
            }

            HandleTelemetrySettingStateChanges(storedProduct);
            UpdateStoredProducts(updatedStoredProducts);
        }

        /// <summary>
        /// Copies a changed session state; when the session ends the setting check is reset, which
        /// puts the product back in the setting request list. The alarm and log run on every call.
        /// </summary>
        private void UpdateStoredProductTelemetrySessionState(Product storedProduct, TelemetrySessionState telemetrySessionState)
        {
            var updatedStoredProducts = new List<Product>();

            if (!storedProduct.IsTelemetrySessionStateEquals(telemetrySessionState))
            {
                storedProduct.IsTelemetrySessionActive = telemetrySessionState.IsTelemetrySessionActive;
                if (!telemetrySessionState.IsTelemetrySessionActive)
                {
                    storedProduct.IsTelemetrySettingChecked = false;
                }
                updatedStoredProducts.Add(storedProduct);
            }

            HandleTelemetrySessionStateChanges(storedProduct);
            UpdateStoredProducts(updatedStoredProducts);
        }

        /// <summary>
        /// Coordinates are stored on the product as strings produced by ToString with the current
        /// culture.
        /// </summary>
        private void UpdateStoredProductGpsState(Product storedProduct, GpsState gpsState)
        {
            var updatedStoredProducts = new List<Product>();

            storedProduct.Latitude = gpsState.Latitude.ToString();
            storedProduct.Longitude = gpsState.Longitude.ToString();

            updatedStoredProducts.Add(storedProduct);

            UpdateStoredProducts(updatedStoredProducts);
        }

        /// <summary>
        /// Recomputes IP conflicts across all cached products by comparing each with every other
        /// one; two products sharing a non-empty address both become conflicting. A log is written
        /// only on a flag change, but every product is saved.
        /// </summary>
        private void CheckIPAddressesConflict()
        {
            var updatedProducts = new List<Product>();
            foreach (var productItem in _productId2Products)
            {
                var allOtherProductsWithSameIPAddress = _productId2Products.Values.Where(otherProduct => otherProduct.Id != productItem.Key && otherProduct.IPAddress == productItem.Value.IPAddress && otherProduct.IPAddress != "").ToList();
                bool currentProductHasIPConflict = allOtherProductsWithSameIPAddress.Any();
                if (productItem.Value.HasIPConflict != currentProductHasIPConflict)
                {
                    productItem.Value.HasIPConflict = currentProductHasIPConflict;

                    AddIPConflictWmlogs(productItem.Value);
                }
                updatedProducts.Add(productItem.Value);
            }

            UpdateStoredProducts(updatedProducts);
        }

        /// <summary>
        /// Writes new networks in one batch; a failure is logged.
        /// </summary>
        private void SaveNetworks(List<Network> networks)
        {
            try
            {
                using (var scope = _rootServiceProvider.CreateScope())
                {
                    var networkBL = scope.ServiceProvider.GetService<NetworkBL>();
                    networkBL.AddMultipleNetworks(networks);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("CollectService : Cannot save new networks, error: " + ex.Message);
            }
        }

        /// <summary>
        /// Builds Network entries for one product from the SNMP network states, saves them and
        /// returns the same list.
        /// </summary>
        private List<Network> AddNetworks(SnmpNetworkFetchingResponse snmpNetworkFetchingResponse)
        {
            var newStoredProductNetworks = new List<Network>();
            snmpNetworkFetchingResponse.SnmpNetworkStates.ForEach((snmpNetworkFetchingItem) =>
            {
                newStoredProductNetworks.Add(new Network()
                {
                    Index = snmpNetworkFetchingItem.Index,
                    Name = snmpNetworkFetchingItem.Name,
                    Label = snmpNetworkFetchingItem.Label,
                    Status = snmpNetworkFetchingItem.Status,
                    InterfaceIndex = snmpNetworkFetchingItem.InterfaceIndex,
                    Mode = snmpNetworkFetchingItem.Mode,
                    IPAddress = snmpNetworkFetchingItem.IPAddress,
                    IPGateway = snmpNetworkFetchingItem.IPGateway,
                    IPMask = snmpNetworkFetchingItem.IPMask,
                    MACAddress = snmpNetworkFetchingItem.MACAddress,
                    ProductId = snmpNetworkFetchingResponse.ProductId,
                    MemberElementNames = snmpNetworkFetchingItem.MemberElementNames,
                    MemberElementIndexs = snmpNetworkFetchingItem.MemberElementIndexs
                });
            });

            SaveNetworks(newStoredProductNetworks);

            return newStoredProductNetworks;
        }

        private void SaveElements(List<Element> elements)
        {
            try
            {
                using (var scope = _rootServiceProvider.CreateScope())
                {
                    var elementBL = scope.ServiceProvider.GetService<ElementBL>();
                    elementBL.AddMultipleElements(elements);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("CollectService : Cannot save new elements, error: " + ex.Message);
            }
        }

        /// <summary>
        /// Builds plain, cellular and GPS elements for one product from the three SNMP responses,
        /// links elements to the networks that list their interface index, saves them and returns
        /// the list.
        /// </summary>
        private List<Element> AddElements(SnmpElementFetchingResponse snmpElementFetchingResponse, SnmpCellularElementFetchingResponse snmpCellularElementFetchingResponse, SnmpGpsElementFetchingResponse snmpGpsElementFetchingResponse, List<Network> newStoredProductNetworks)
        {
            List<Element> newElements = new List<Element>();

            snmpElementFetchingResponse.SnmpElementStates.ForEach((snmpElementFetchingItem) =>
            {
                newElements.Add(new Element()
                {
                    Index = snmpElementFetchingItem.Index,
                    Type = snmpElementFetchingItem.Type,
                    Name = snmpElementFetchingItem.Name,
                    Label = snmpElementFetchingItem.Label,
                    Status = snmpElementFetchingItem.Status,
                    Channel = snmpElementFetchingItem.Channel,
                    Mode = snmpElementFetchingItem.Mode,
                    Rate = snmpElementFetchingItem.Rate,
                    MACAddress = snmpElementFetchingItem.MACAddress,
                    Mtu = snmpElementFetchingItem.Mtu,
                    InterfaceIndex = snmpElementFetchingItem.InterfaceIndex,
                    ProductId = snmpElementFetchingResponse.ProductId
                });
            });

            snmpCellularElementFetchingResponse.SnmpCellularElementStates.ForEach((snmpCellularElementFetchingItem) =>
            {
                newElements.Add(new CellularElement()
                {
                    Index = snmpCellularElementFetchingItem.Index,
                    Type = snmpCellularElementFetchingItem.Type,
                    Name = snmpCellularElementFetchingItem.Name,
                    Label = snmpCellularElementFetchingItem.Label,
                    Status = snmpCellularElementFetchingItem.Status,
                    Rate = snmpCellularElementFetchingItem.Rate,
                    MACAddress = snmpCellularElementFetchingItem.MACAddress,
                    Mtu = snmpCellularElementFetchingItem.Mtu,
                    InterfaceIndex = snmpCellularElementFetchingItem.InterfaceIndex,
                    Imei = snmpCellularElementFetchingItem.Imei,
                    Model = snmpCellularElementFetchingItem.Model,
                    SimSelected = snmpCellularElementFetchingItem.SimSelected,
                    SimState = snmpCellularElementFetchingItem.SimState,
                    SimImsi = snmpCellularElementFetchingItem.SimImsi,
                    AttachMode = snmpCellularElementFetchingItem.AttachMode,
                    Operator = snmpCellularElementFetchingItem.Operator,
                    Mcc = snmpCellularElementFetchingItem.Mcc,
                    Mnc = snmpCellularElementFetchingItem.Mnc,
                    BaseLac = snmpCellularElementFetchingItem.BaseLac,
                    BaseCid = snmpCellularElementFetchingItem.BaseCid,
                    RegistrationClass = snmpCellularElementFetchingItem.RegistrationClass,
                    AccessTech = snmpCellularElementFetchingItem.AccessTech,
                    BandName = snmpCellularElementFetchingItem.BandName,
                    Arfcn = snmpCellularElementFetchingItem.Arfcn,
                    ProductId = snmpCellularElementFetchingResponse.ProductId
                });
            });

            snmpGpsElementFetchingResponse.SnmpGpsElementStates.ForEach((snmpGpsElementFetchingItem) =>
            {
                newElements.Add(new GpsElement()
                {
                    Index = snmpGpsElementFetchingItem.Index,
                    Type = snmpGpsElementFetchingItem.Type,
                    Name = snmpGpsElementFetchingItem.Name,
                    Label = snmpGpsElementFetchingItem.Label,
                    Status = snmpGpsElementFetchingItem.Status,
                    Latitude = snmpGpsElementFetchingItem.Latitude,
                    Longitude = snmpGpsElementFetchingItem.Longitude,
                    Altitude = snmpGpsElementFetchingItem.Altitude,
                    Speed = snmpGpsElementFetchingItem.Speed,
                    CourseDirection = snmpGpsElementFetchingItem.CourseDirection,
                    Dimension = snmpGpsElementFetchingItem.Dimension,
                    ProductId = snmpGpsElementFetchingResponse.ProductId
                });
            });

            // Member indexes are matched to element InterfaceIndex; the loop runs i from 1 and
            // reads index i - 1, so every member is checked. When several elements share an
            // interface index, the first one gets the network.
            newStoredProductNetworks.ForEach((network) =>
            {
                if (network.MemberElementIndexs != null && network.MemberElementIndexs.Length > 0)
                {
                    for (int i = 1; i <= network.MemberElementIndexs.Length; i++)
                    {
                        var storedNetworkMemberElement = newElements.FirstOrDefault((elmnt) => elmnt.InterfaceIndex == network.MemberElementIndexs[i - 1]);
                        if (storedNetworkMemberElement != null)
                        {
                            storedNetworkMemberElement.NetworkId = network.Id;
                        }
                    }
                }
            });

            SaveElements(newElements);

            return newElements;
        }

        private void SaveFunctions(List<Function> functions)
        {
            try
            {
                using (var scope = _rootServiceProvider.CreateScope())
                {
                    var functionBL = scope.ServiceProvider.GetService<FunctionBL>();
                    functionBL.AddMultipleFunctions(functions);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("CollectService : Cannot save new functions, error: " + ex.Message);
            }
        }

        /// <summary>
        /// Builds functions for one product, each tied to the Ethernet or WiFi element whose Index
        /// equals the function's EltPhy, linked to networks by interface index, then saved and
        /// returned.
        /// </summary>
        private List<Function> AddFunctions(SnmpFunctionFetchingResponse snmpFunctionFetchingResponse, List<Element> newStoredProductEthernerWiFiElements, List<Network> newStoredProductNetworks)
        {
            List<Function> newFunctions = new List<Function>();
            snmpFunctionFetchingResponse.SnmpFunctionStates.ForEach((snmpFunctionFetchingItem) =>
            {
                // Single throws when no element or more than one has that index; the exception
                // reaches the catch in HandleProductConfigurationFetchingResponse after networks
                // and elements were saved, and no function list is cached for the product.
                newFunctions.Add(new Function()
                {
                    Index = snmpFunctionFetchingItem.Index,
                    Role = snmpFunctionFetchingItem.Role,
                    Ssid = snmpFunctionFetchingItem.Ssid,
                    BSsid = snmpFunctionFetchingItem.BSsid,
                    Channel = snmpFunctionFetchingItem.Channel,
                    Security = snmpFunctionFetchingItem.Security,
                    Band = snmpFunctionFetchingItem.Band,
                    AssociationsNumber = snmpFunctionFetchingItem.AssociationsNumber,
                    Signal_dBm = snmpFunctionFetchingItem.Signal_dBm,
                    SignalPrct = snmpFunctionFetchingItem.SignalPrct,
                    InterfaceIndex = snmpFunctionFetchingItem.InterfaceIndex,
                    IsIsolatingAP = snmpFunctionFetchingItem.IsIsolatingAP,
                    IsConnected = snmpFunctionFetchingItem.IsConnected,
                    ChartColor = GetFunctionChartColor(snmpFunctionFetchingResponse.ProductId, snmpFunctionFetchingItem.Index),
                    Name = snmpFunctionFetchingItem.Name,
                    ProductId = snmpFunctionFetchingResponse.ProductId,
                    ElementId = newStoredProductEthernerWiFiElements.Single((element) => element.Index == snmpFunctionFetchingItem.EltPhy).Id
                });
            });

            newStoredProductNetworks.ForEach((network) =>
            {
                if (network.MemberElementIndexs != null && network.MemberElementIndexs.Length > 0)
                {
                    for (int i = 1; i <= network.MemberElementIndexs.Length; i++)
                    {
                        // SingleOrDefault returns null for no match but throws when two functions
                        // share the interface index.
                        var storedNetworkMemberFunction = newFunctions.SingleOrDefault((elmnt) => elmnt.InterfaceIndex == network.MemberElementIndexs[i - 1]);
                        if (storedNetworkMemberFunction != null)
                        {
                            storedNetworkMemberFunction.NetworkId = network.Id;
                        }
                    }
                }
            });

            SaveFunctions(newFunctions);

            return newFunctions;
        }

        /// <summary>
        /// Saves one function in its own scope; a failure is logged.
        /// </summary>
        private void UpdateStoredFunction(Function storedFunction)
        {
            try
            {
                using (var scope = _rootServiceProvider.CreateScope())
                {
                    var functionBL = scope.ServiceProvider.GetService<FunctionBL>();
                    functionBL.UpdateFunction(storedFunction);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("CollectService : Cannot update function, error: " + ex.Message);
            }
        }

        /// <summary>
        /// Copies the state fields onto the cached function and saves it.
        /// </summary>
        private void UpdateFunctionState(Function storedFunction, FunctionState functionFetchingItem)
        {
            storedFunction.IsConnected = functionFetchingItem.IsConnected;
            storedFunction.AssociationsNumber = functionFetchingItem.AssociationsNumber;
            storedFunction.Signal_dBm = functionFetchingItem.Signal_dBm;
            storedFunction.SignalPrct = functionFetchingItem.SignalPrct;
            storedFunction.BSsid = functionFetchingItem.BSsid;
            storedFunction.Channel = functionFetchingItem.Channel;
            UpdateStoredFunction(storedFunction);
        }

        private void SaveFunctionRecord(FunctionRecord functionRecord)
        {
            try
            {
                using (var scope = _rootServiceProvider.CreateScope())
                {
                    var functionRecordBL = scope.ServiceProvider.GetService<FunctionRecordBL>();
                    functionRecordBL.AddFunctionRecord(functionRecord);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("CollectService : Cannot save new function record, error: " + ex.Message);
            }
        }

        /// <summary>
        /// Writes one history record for a function state. The Value holds the association count
        /// for the Station_AP_802_11 role and Signal_dBm for every other role, including
        /// Station_AP_802_11_Dual_Band.
        /// </summary>
        private void AddFunctionRecord(string productId, int functionId, FunctionState functionState)
        {
            var newFunctionRecord = new FunctionRecord()
            {
                BSsid = functionState.BSsid,
                IsConnected = functionState.IsConnected,
                ProductionDateTime_Utc = functionState.ProductionDateTime_Utc,
                ReceptionDateTime_Utc = functionState.ReceptionDateTime_Utc,
                Value = functionState.Role == ETypeRole.Station_AP_802_11 ? (double?)functionState.AssociationsNumber : (double?)functionState.Signal_dBm,
                FunctionId = functionId,
                ProductId = productId
            };
            SaveFunctionRecord(newFunctionRecord);
        }

        /// <summary>
        /// Changes a function's chart color; returns false when the product has no cached
        /// functions, the function id is unknown or the save throws.
        /// </summary>
        internal bool UpdateFunctionChartColor(string productId, int functionId, string functionChartColor)
        {
            bool isSuccess = false;
            try
            {
                bool okGetStoredFunctions = _productId2Functions.TryGetValue(productId, out var storedFunctions);
                if (okGetStoredFunctions)
                {
                    var storedFunction = storedFunctions.FirstOrDefault((f) => f.Id == functionId);
                    if (storedFunction != null)
                    {
                        UpdateFunctionChartColor(storedFunction, functionChartColor);
                        isSuccess = true;
                    }
                }
            }
            catch (Exception ex)
            {
                isSuccess = false;
                _logger.LogError("Error during updating function chart color, error: " + ex.Message);
            }
            return isSuccess;
        }

        /// <summary>
        /// Returns the chart color for a function key made of the product id and the function index
        /// as two uppercase hex digits; index 10 of product "P1" gives key "P10A". A cached color
        /// is returned as is; otherwise a color is generated and kept if no function uses it yet,
        /// or the method retries with fully random colors until an unused one comes up.
        /// </summary>
        private string GetFunctionChartColor(string productId, int functionIndex, bool fromFunctionId = true)
        {
            string? color = null;
            string functionId = productId + functionIndex.ToString("X2");
            bool ok = _functionId2FunctionChartColors.TryGetValue(functionId, out color);
            if (ok && color is not null)
            {
                return color;
            }
            string? randomColor = GetRandomFunctionChartColor(functionId, fromFunctionId);
            if (!_functionId2FunctionChartColors.Values.Contains(randomColor))
            {
                _ = _functionId2FunctionChartColors.TryAdd(functionId, randomColor);
                return randomColor;
            }
            else
            {
                // The retry passes fromFunctionId false, so later attempts skip the key-derived
                // ranges.
                return GetFunctionChartColor(productId, functionIndex, fromFunctionId: false);
            }
        }

        /// <summary>
        /// Produces an HTML color string. With fromFunctionId, the key is read as hex pairs into
        /// bytes and, when there are at least 7 bytes, bytes 0, 3 and 6 set the lower bounds for
        /// red, green and blue. Otherwise each channel is random in 0 to 254, since Random.Next
        /// excludes its upper bound.
        /// </summary>
        private string GetRandomFunctionChartColor(string functionId, bool fromFunctionId = true)
        {
            if (fromFunctionId)
            {
                var byteList = new List<byte>();
                for (int charSample = 0; charSample < functionId.Length; charSample += 2)
                {
                    if ((functionId.Length - charSample) >= 2)
                    {
                        // Convert.ToByte with base 16 throws FormatException on a non-hex
                        // character, and nothing in this method catches it.
                        byteList.Add(Convert.ToByte(functionId.Substring(charSample, 2), 16));
                    }
                    else
                    {
                        // A key of odd length ends with a single character, parsed as one hex
                        // digit.
                        byteList.Add(Convert.ToByte(functionId.Substring(charSample, functionId.Length - charSample), 16));
                    }
                }
                var functionIdSamples = byteList.ToArray();
                if (functionIdSamples.Length >= 7)
                {
                    // For a key of "A1B2C3D4E5F60A" the bytes are A1, B2, C3, D4, E5, F6 and 0A,
                    // so red is drawn from 0xA1 to 254, green from 0xD4 and blue from 0x0A.
                    return ColorTranslator.ToHtml(Color.FromArgb(_random.Next(functionIdSamples[0], 255), _random.Next(functionIdSamples[3], 255), _random.Next(functionIdSamples[6], 255)));
                }
            }
            // sinon couleur aléatoire
            return ColorTranslator.ToHtml(Color.FromArgb(_random.Next(0, 255), _random.Next(0, 255), _random.Next(0, 255)));
        }

        /// <summary>
        /// Sets the color on the cached function and saves it.
        /// </summary>
        private void UpdateFunctionChartColor(Function storedFunction, string functionChartColor)
        {
            storedFunction.ChartColor = functionChartColor;
            UpdateStoredFunction(storedFunction);
        }

        /// <summary>
        /// Saves one element in its own scope; a failure is logged.
        /// </summary>
        private void UpdateStoredElement(Element storedElement)
        {
            try
            {
                using (var scope = _rootServiceProvider.CreateScope())
                {
                    var elementBL = scope.ServiceProvider.GetService<ElementBL>();
                    elementBL.UpdateElement(storedElement);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("CollectService : Cannot update element, error: " + ex.Message);
            }
        }

        /// <summary>
        /// Copies the GPS fields onto the cached element and saves it.
        /// </summary>
        private void UpdateGpsElementState(GpsElement storedGpsElement, GpsState gpsState)
        {
            storedGpsElement.Status = gpsState.Status;
            storedGpsElement.Latitude = gpsState.Latitude;
            storedGpsElement.Longitude = gpsState.Longitude;
            storedGpsElement.Altitude = gpsState.Altitude;
            storedGpsElement.Speed = gpsState.Speed;
            storedGpsElement.CourseDirection = gpsState.CourseDirection;
            storedGpsElement.Dimension = gpsState.Dimension;
            UpdateStoredElement(storedGpsElement);
        }

        /// <summary>
        /// Searches every cached element for one with the given MAC address and a product id,
        /// returning the first match's product id or null when none is found.
        /// </summary>
        private string? GetProdcutIdFromElementMacAddress(string elementMacAddress)
        {
            string? productId = null;
            var allCachedElements = _productId2Elements.Values.SelectMany(x => x).ToList();
            foreach (var cachedElement in allCachedElements)
            {
                if (cachedElement.MACAddress == elementMacAddress && !string.IsNullOrEmpty(cachedElement.ProductId))
                {
                    productId = cachedElement.ProductId;
                    break;
                }
            }

            return productId;
        }

        private void SaveGpsRecord(GpsRecord gpsRecord)
        {
            try
            {
                using (var scope = _rootServiceProvider.CreateScope())
                {
                    var gpsRecordBL = scope.ServiceProvider.GetService<GpsRecordBL>();
                    gpsRecordBL.AddGpsRecord(gpsRecord);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("CollectService : Cannot save new gps record, error: " + ex.Message);
            }
        }

        /// <summary>
        /// Writes one GPS history record for the given element with both timestamps taken from the
        /// state.
        /// </summary>
        private void AddGpsRecord(string productId, int gpsElementId, GpsState gpsState)
        {
            var newGpsRecord = new GpsRecord()
            {
                Latitude = gpsState.Latitude,
                Longitude = gpsState.Longitude,
                Altitude = gpsState.Altitude,
                Speed = gpsState.Speed,
                CourseDirection = gpsState.CourseDirection,
                Dimension = gpsState.Dimension,
                ReceptionDateTime_Utc = gpsState.ReceptionDateTime_Utc,
                ProductionDateTime_Utc = gpsState.ProductionDateTime_Utc,
                ProductId = productId,
                GpsElementId = gpsElementId
            };
            SaveGpsRecord(newGpsRecord);
        }

        /// <summary>
        /// Raises the new-product alarm, then writes the new-product logs.
        /// </summary>
        private void HandleNewProductChanges(Product storedProduct)
        {
            _alarmService.HandleNewProductChanges(storedProduct);

            //WMLogs
            AddNewProductWmlogs(storedProduct);
        }

        /// <summary>
        /// Firmware and configuration differences are checked independently, so one discovery
        /// change can raise both alarms and both logs.
        /// </summary>
        private void HandleUdapDataChanges(Product storedProduct, UdapLocalDiscoveryItem newProductUdapData)
        {
            if (!storedProduct.IsUdapFirmwareDataEquals(newProductUdapData))
            {
                _alarmService.HandleProductFirmwareChanges(storedProduct);
                //WMLogs
                AddUdapFirmwareDataChangeWmlogs(storedProduct, newProductUdapData);
            }
            if (!storedProduct.IsUdapConfigurationEquals(newProductUdapData))
            {
                _alarmService.HandleProductConfigurationChanges(storedProduct);
                //WMLogs
                AddUdapConfigurationDataChangeWmlogs(storedProduct, newProductUdapData);
            }
        }

        /// <summary>
        /// Raises firmware and configuration alarms for SNMP data. Configuration changes count only
        /// when the product does not support hashes or already had one, so the first hash received
        /// on a supporting product raises no configuration alarm.
        /// </summary>
        private void HandleSnmpDataChanges(Product storedProduct, SnmpProductDataFetchingResponse newProductSnmpData)
        {
            if (!storedProduct.IsSnmpFirmwareDataEquals(newProductSnmpData))
            {
                _alarmService.HandleProductFirmwareChanges(storedProduct);
                //WMLogs
                AddSnmpFirmwareDataChangeWmlogs(storedProduct, newProductSnmpData);
            }

            var doesProductSupportHashConfiguration = _catalogBL.DoesProductSupportHashConfiguration(storedProduct.ProductCode);
            if (!doesProductSupportHashConfiguration || !string.IsNullOrEmpty(storedProduct.ConfigurationHash)) // External Snmp Wifi Scan device does not support hash configuration
            {
                if (!storedProduct.IsSnmpConfigurationEquals(newProductSnmpData))
                {
                    _alarmService.HandleProductConfigurationChanges(storedProduct);
                    //WMLogs
                    AddSnmpConfigurationDataChangeWmlogs(storedProduct, newProductSnmpData);
                }
            }
        }

        /// <summary>
        /// Acts only when the product's detection state differs from before. A product still marked
        /// new that stops being detected is deleted and reported through willBeDeleted so the
        /// caller does not save it; alarms and logs follow in both directions.
        /// </summary>
        private void HandleReachabilityChanges(Product storedProduct, bool isReachableBefore, out bool willBeDeleted)
        {
            willBeDeleted = false;

            if (storedProduct.IsDetected != isReachableBefore)
            {
                if (!storedProduct.IsDetected && storedProduct.IsNew)
                {
                    willBeDeleted = true;
                    RemoveCacheProduct(storedProduct.Id);
                }
                _alarmService.HandleProductReachabilityChanges(storedProduct);

                //WMLogs
                AddReachabilityChangeWmlogs(storedProduct, isReachableBefore);
            }
        }

        private void HandleFunctionSignalChanges(Product product, Function function)
        {
            _alarmService.HandleFunctionSignalChanges(product, function);
        }

        /// <summary>
        /// Schedules an automatic telemetry setting update for an incompatible product when the
        /// setting allows it, then logs the setting state whatever it is.
        /// </summary>
        internal void HandleTelemetrySettingStateChanges(Product storedProduct)
        {
            if (!storedProduct.IsTelemetrySettingCompatible && _currentOperationalSetting.IsTelemetrySettingEnabled)
            {
                using (var scope = _rootServiceProvider.CreateScope())
                {
                    var updateBL = scope.ServiceProvider.GetService<UpdateBL>();
                    // An incompatible setting with telemetry settings enabled schedules an
                    // automatic update at the configured time.
                    updateBL.CreateAutomaticTelemetrySettingUpdate(storedProduct.Id, _currentOperationalSetting.GetTelemetrySettingUpdateDateTime_Utc());
                }
            }

            //WMLogs
            AddTelemetrySettingWmlogs(storedProduct);
        }

        /// <summary>
        /// Raises the telemetry state alarm and logs whether the session is active.
        /// </summary>
        internal void HandleTelemetrySessionStateChanges(Product storedProduct)
        {
            _alarmService.HandleProductTelemetryStateChanges(storedProduct);

            //WMLogs
            AddTelemetryStateWmlogs(storedProduct);
        }

        /// <summary>
        /// Logs an update message for a known product that is not being deleted; unknown ids are
        /// ignored.
        /// </summary>
        internal void HandleUpdateChanges(string productId, string updateMessage)
        {
            bool okGet = _productId2Products.TryGetValue(productId, out var storedProduct);
            if (okGet && storedProduct != null)
            {
                if (storedProduct.IsDeletionInProgress)
                {
                    return;
                }
                AddUpdateWmlogs(storedProduct, updateMessage);
            }
        }

        /// <summary>
        /// Builds a log entry stamped with the current UTC time; the type defaults to System.
        /// </summary>
        private Wmlog GetWmlog(string productId, string wmlogMessage, ELogItem logItem, ELogType logType = ELogType.System)
        {
            return new Wmlog() { ProductId = productId, Description = wmlogMessage, CreationDateTime_Utc = DateTime.UtcNow, Item = logItem, Type = logType };
        }

        /// <summary>
        /// Writes the new-product log, plus a validation log when the product was auto-validated
        /// (IsNew false) and an emergency upgrade log when the product reports that state.
        /// </summary>
        private void AddNewProductWmlogs(Product storedProduct)
        {
            List<Wmlog> newWmlogs = new List<Wmlog>();

            newWmlogs.Add(GetWmlog(storedProduct.Id, "New product : " +
                                                     $"UniqueID : {storedProduct.Id}, " +
                                                     $"IP : {storedProduct.IPAddress}, " +
                                                     $"Firmware Name : {storedProduct.FirmwareName}",
                                                     ELogItem.NewProduct, ELogType.System));

            if (!storedProduct.IsNew)
            {
                newWmlogs.Add(GetWmlog(storedProduct.Id, "New product validation", ELogItem.ProductValidation, ELogType.System));
            }

            if (storedProduct.IsInEmergencyUpgradeState())
            {
                newWmlogs.Add(GetWmlog(storedProduct.Id, "Emergency upgrade : " +
                                                         $"UniqueID : {storedProduct.Id}, " +
                                                         $"IP : {storedProduct.IPAddress}, " +
                                                         $"Firmware Name : {storedProduct.FirmwareName}",
                                                         ELogItem.EmergencyProductUpgrade, ELogType.System));
            }
            AddWmlogs(newWmlogs);
        }

        private void AddUdapFirmwareDataChangeWmlogs(Product storedProduct, UdapLocalDiscoveryItem newProductUdapData)
        {
            List<Wmlog> newWmlogs = new List<Wmlog>();

            newWmlogs.Add(GetWmlog(storedProduct.Id, "Firmware Update : " +
                                                     $"UniqueID : {storedProduct.Id}, " +
                                                     $"IP : {storedProduct.IPAddress}, " +
                                                     $"Old Firmware Version : {storedProduct.FirmwareVersion}, " +
                                                     $"New Firmware Version : {newProductUdapData.FirmwareVersion}",
                                                     ELogItem.ProductVersionChange, ELogType.System));

            AddWmlogs(newWmlogs);
        }

        private void AddUdapConfigurationDataChangeWmlogs(Product storedProduct, UdapLocalDiscoveryItem newProductUdapData)
        {
            List<Wmlog> newWmlogs = new List<Wmlog>();

            newWmlogs.Add(GetWmlog(storedProduct.Id, "Configuration Update : " +
                                                     $"UniqueID : {storedProduct.Id}, " +
                                                     $"IP : {storedProduct.IPAddress}, " +
                                                     $"Firmware Name : {storedProduct.FirmwareName}",
                                                     ELogItem.Information, ELogType.System));
            // An incoming product code of 0 adds an emergency upgrade entry under the id carried
            // by the new data.
            if (newProductUdapData.ProductCode == 0)
            {
                newWmlogs.Add(GetWmlog(newProductUdapData.Id, $"Emergency upgrade : UniqueID : {newProductUdapData.Id}, IP : {newProductUdapData.IPAddress}, Firmware Name : {newProductUdapData.FirmwareName}", ELogItem.EmergencyProductUpgrade, ELogType.System));
            }

            AddWmlogs(newWmlogs);
        }

        private void AddSnmpFirmwareDataChangeWmlogs(Product storedProduct, SnmpProductDataFetchingResponse newProductSnmpData)
        {
            List<Wmlog> newWmlogs = new List<Wmlog>();

            newWmlogs.Add(GetWmlog(storedProduct.Id, "Firmware Update : " +
                                                     $"UniqueID : {storedProduct.Id}, " +
                                                     $"IP : {storedProduct.IPAddress}, " +
                                                     $"Old Firmware Version : {storedProduct.FirmwareVersion}, " +
                                                     $"New Firmware Version : {newProductSnmpData.FirmwareVersion}",
                                                     ELogItem.ProductVersionChange, ELogType.System));

            AddWmlogs(newWmlogs);
        }

        private void AddSnmpConfigurationDataChangeWmlogs(Product storedProduct, SnmpProductDataFetchingResponse newProductSnmpData)
        {
            List<Wmlog> newWmlogs = new List<Wmlog>();

            newWmlogs.Add(GetWmlog(storedProduct.Id, "Configuration Update : " +
                                                     $"UniqueID : {storedProduct.Id}, " +
                                                     $"IP : {storedProduct.IPAddress}, " +
                                                     $"Firmware Name : {storedProduct.FirmwareName}, " +
                                                     $"Old Configuration Hash : {storedProduct.ConfigurationHash}, " +
                                                     $"New Configuration Hash : {newProductSnmpData.ConfigurationHash}",
                                                     ELogItem.Information, ELogType.System));

            AddWmlogs(newWmlogs);
        }

        /// <summary>
        /// Writes a disconnected log when the product is no longer detected, or a connected log
        /// when it is detected now and was not before. Callers reach this only after detection
        /// changed, so one of the two applies.
        /// </summary>
        private void AddReachabilityChangeWmlogs(Product storedProduct, bool isReachableBefore)
        {
            List<Wmlog> newWmlogs = new List<Wmlog>();
            if (!storedProduct.IsDetected)
            {
                newWmlogs.Add(GetWmlog(storedProduct.Id, "Product disconnected : " +
                                                         $"UniqueID : {storedProduct.Id}, " +
                                                         $"IP : {storedProduct.IPAddress}, " +
                                                         $"Firmware Name : {storedProduct.FirmwareName}",
                                                         ELogItem.ProductUnreachable, ELogType.System));
            }
            else if (!isReachableBefore)
            {
                newWmlogs.Add(GetWmlog(storedProduct.Id, "Product connected : " +
                                                         $"UniqueID : {storedProduct.Id}, " +
                                                         $"IP : {storedProduct.IPAddress}, " +
                                                         $"Firmware Name : {storedProduct.FirmwareName}",
                                                         ELogItem.ProductReachable, ELogType.System));
            }

            AddWmlogs(newWmlogs);
        }

        /// <summary>
        /// The message depends on the flag's current value: the start of a conflict when set, its
        /// end when cleared.
        /// </summary>
        private void AddIPConflictWmlogs(Product storedProduct)
        {
            List<Wmlog> newWmlogs = new List<Wmlog>();
            if (storedProduct.HasIPConflict)
            {
                newWmlogs.Add(GetWmlog(storedProduct.Id, "IP Conflit : " +
                                                         $"UniqueID : {storedProduct.Id}, " +
                                                         $"IP : {storedProduct.IPAddress}, " +
                                                         $"Firmware Name : {storedProduct.FirmwareName}",
                                                         ELogItem.ProductIPConflict, ELogType.System));
            }
            else
            {
                newWmlogs.Add(GetWmlog(storedProduct.Id, "End of IP Conflit : " +
                                                         $"UniqueID : {storedProduct.Id}, " +
                                                         $"IP : {storedProduct.IPAddress}, " +
                                                         $"Firmware Name : {storedProduct.FirmwareName}",
                                                         ELogItem.ProductEndOfIPConflict, ELogType.System));
            }

            AddWmlogs(newWmlogs);
        }

        private void AddDeletionWmlogs(Product storedProduct)
        {
            List<Wmlog> newWmlogs = new List<Wmlog>();

            newWmlogs.Add(GetWmlog(storedProduct.Id, "Product deleted", ELogItem.ProductIPConflict, ELogType.System));

            AddWmlogs(newWmlogs);
        }

        /// <summary>
        /// Picks the configuration validated message when the hash is valid, otherwise the new
        /// product validation message when the product is new; with neither, nothing is written.
        /// ValidateStoredProduct calls it before changing those flags.
        /// </summary>
        private void AddValidationWmlogs(Product storedProduct)
        {
            List<Wmlog> newWmlogs = new List<Wmlog>();

            if (storedProduct.IsConfigurationHashValid)
            {
                newWmlogs.Add(GetWmlog(storedProduct.Id, "Configuration validated : " +
                                                         $"UniqueID : {storedProduct.Id}, " +
                                                         $"IP : {storedProduct.IPAddress}, " +
                                                         $"Firmware Name : {storedProduct.FirmwareName}",
                                                        ELogItem.ProductConfigurationValidation, ELogType.System));
            }
            else if (storedProduct.IsNew)
            {
                newWmlogs.Add(GetWmlog(storedProduct.Id, "New product validation : " +
                                                         $"UniqueID : {storedProduct.Id}, " +
                                                         $"IP : {storedProduct.IPAddress}, " +
                                                         $"Firmware Name : {storedProduct.FirmwareName}",
                                                         ELogItem.ProductValidation, ELogType.System));
            }

            AddWmlogs(newWmlogs);
        }

        private void AddUpdateWmlogs(Product storedProduct, string updateMessage)
        {
            List<Wmlog> newWmlogs = new List<Wmlog>();

            newWmlogs.Add(GetWmlog(storedProduct.Id, updateMessage, ELogItem.Information, ELogType.System));

            AddWmlogs(newWmlogs);
        }

        /// <summary>
        /// Picks one of three messages in order: valid setting, then compatible setting, otherwise
        /// incompatible.
        /// </summary>
        private void AddTelemetrySettingWmlogs(Product storedProduct)
        {
            List<Wmlog> newWmlogs = new List<Wmlog>();

            if (storedProduct.IsTelemetrySettingValid)
            {
                newWmlogs.Add(GetWmlog(storedProduct.Id, "Valid telemetry setting : " +
                                                         $"UniqueID : {storedProduct.Id}, " +
                                                         $"IP : {storedProduct.IPAddress}, " +
                                                         $"Firmware Name : {storedProduct.FirmwareName}",
                                                         ELogItem.ProductTelemetrySettingState, ELogType.System));
            }
            else if (storedProduct.IsTelemetrySettingCompatible)
            {
                newWmlogs.Add(GetWmlog(storedProduct.Id, "Compatible telemetry setting : " +
                                                         $"UniqueID : {storedProduct.Id}, " +
                                                         $"IP : {storedProduct.IPAddress}, " +
                                                         $"Firmware Name : {storedProduct.FirmwareName}",
                                                         ELogItem.ProductTelemetrySettingState, ELogType.System));
            }
            else
            {
                newWmlogs.Add(GetWmlog(storedProduct.Id, "Incompatible telemetry setting : " +
                                                         $"UniqueID : {storedProduct.Id}, " +
                                                         $"IP : {storedProduct.IPAddress}, " +
                                                         $"Firmware Name : {storedProduct.FirmwareName}",
                                                         ELogItem.ProductTelemetrySettingState, ELogType.System));
            }

            AddWmlogs(newWmlogs);
        }

        private void AddTelemetryStateWmlogs(Product storedProduct)
        {
            List<Wmlog> newWmlogs = new List<Wmlog>();

            if (storedProduct.IsTelemetrySessionActive)
            {
                newWmlogs.Add(GetWmlog(storedProduct.Id, "Active telemetry : " +
                                                         $"UniqueID : {storedProduct.Id}, " +
                                                         $"IP : {storedProduct.IPAddress}, " +
                                                         $"Firmware Name : {storedProduct.FirmwareName}",
                                                         ELogItem.ProductTelemetryState, ELogType.System));
            }
            else
            {
                newWmlogs.Add(GetWmlog(storedProduct.Id, "Inactive telemetry : " +
                                                         $"UniqueID : {storedProduct.Id}, " +
                                                         $"IP : {storedProduct.IPAddress}, " +
                                                         $"Firmware Name : {storedProduct.FirmwareName}",
                                                         ELogItem.ProductTelemetryState, ELogType.System));
            }

            AddWmlogs(newWmlogs);
        }

        /// <summary>
        /// Writes log entries in one batch; an empty list returns without opening a scope, and a
        /// failure is logged.
        /// </summary>
        internal void AddWmlogs(List<Wmlog> wmlogs)
        {
            try
            {
                if (wmlogs.Any())
                {
                    using (var scope = _rootServiceProvider.CreateScope())
                    {
                        var wmlogBL = scope.ServiceProvider.GetService<Server.Services.BusinessLogicServices.WmlogBL>();
                        wmlogBL.AddMultipleWmlogs(wmlogs);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("CollectService : Cannot save new wmlog error: " + ex.Message);
            }
        }

        /// <summary>
        /// Queues the heavy deletion work on a background task: product records, function records,
        /// logs and syslogs up to the deletion time, then the product itself. The task is not
        /// awaited, so the try/catch here only covers queueing; each clearing step has its own.
        /// </summary>
        private async Task ClearBigProductDataAsync(string productId, DateTime productDeletionDateTime_Utc)
        {
            try
            {
                Task.Run(() =>
                {
                    ClearProductRecords(productId, productDeletionDateTime_Utc);
                    ClearProductFunctionRecords(productId, productDeletionDateTime_Utc);
                    ClearProductWmlogs(productId, productDeletionDateTime_Utc);
                    ClearProductSyslogs(productId, productDeletionDateTime_Utc);
                    // Runs last so the cache entry stays until its records are gone.
                    ClearRemovedProduct(productId);
                });
            }
            catch (Exception ex)
            {
                _logger.LogError("CollectService : Cannot remove big product data asynchronously error: " + ex.Message);
            }
        }

        /// <summary>
        /// Finishes a deletion if the flag is still set: the configuration is cleared, the product
        /// removed from the database and from the cache, then dependent services refresh. A product
        /// whose flag was cleared by rediscovery is left untouched.
        /// </summary>
        private void ClearRemovedProduct(string productId)
        {
            try
            {
                bool okGet = _productId2Products.TryGetValue(productId, out var storedProduct);
                if (okGet && storedProduct != null && storedProduct.IsDeletionInProgress)
                {
                    ClearProductConfiguration(productId);

                    using (var scope = _rootServiceProvider.CreateScope())
                    {
                        var productBL = scope.ServiceProvider.GetService<ProductBL>();
                        productBL.RemoveProduct(storedProduct);
                    }
                    _ = _productId2Products.TryRemove(productId, out Product removedProduct);

                    HandleProductDeletion();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("CollectService : Cannot clear removed product error: " + ex.Message);
            }
        }

        /// <summary>
        /// Removes a product's functions, elements and networks from the database, drops its
        /// function and element lists and its known roaming entries from the cache, and clears the
        /// dropped lists. Telemetry association and mesh link caches are left as they are.
        /// </summary>
        private void ClearProductConfiguration(string productId)
        {
            try
            {
                using (var scope = _rootServiceProvider.CreateScope())
                {
                    var functionBL = scope.ServiceProvider.GetService<FunctionBL>();
                    // Each database removal runs before the matching cache removal.
                    functionBL.RemoveProductFunctions(productId);
                    bool okFunctionsReomove = _productId2Functions.TryRemove(productId, out var removedStoredFunctions);
                    if (okFunctionsReomove && removedStoredFunctions != null)
                    {
                        removedStoredFunctions.Clear();
                    }

                    var elementBL = scope.ServiceProvider.GetService<ElementBL>();
                    elementBL.RemoveProductElements(productId);
                    bool okElementsRemove = _productId2Elements.TryRemove(productId, out var removedStoredElements);
                    if (okElementsRemove && removedStoredElements != null)
                    {
                        removedStoredElements.Clear();
                    }

                    var networkBL = scope.ServiceProvider.GetService<NetworkBL>();
                    networkBL.RemoveProductNetworks(productId);

                    bool okCachedTelemetryRoamingDatasReomove = _productId2KnownTelemetryRoamingRecords.TryRemove(productId, out var removedCachedTelemetryRoamingRecords);
                    if (okCachedTelemetryRoamingDatasReomove && removedCachedTelemetryRoamingRecords != null)
                    {
                        removedCachedTelemetryRoamingRecords.Clear();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("CollectService : Cannot clean product configuration, error: " + ex.Message);
            }
        }

        /// <summary>
        /// Removes the product's records up to the deletion time; a failure is logged and the next
        /// clearing step still runs.
        /// </summary>
        private void ClearProductRecords(string productId, DateTime productDeletionDateTime_Utc)
        {
            try
            {
                using (var scope = _rootServiceProvider.CreateScope())
                {
                    var productRecordBL = scope.ServiceProvider.GetService<ProductRecordBL>();
                    productRecordBL.RemoveProductRecords(productId, productDeletionDateTime_Utc);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("CollectService : Cannot remove product records error: " + ex.Message);
            }
        }

        private void ClearProductFunctionRecords(string productId, DateTime productDeletionDateTime_Utc)
        {
            try
            {
                using (var scope = _rootServiceProvider.CreateScope())
                {
                    var functionRecordBL = scope.ServiceProvider.GetService<FunctionRecordBL>();
                    functionRecordBL.RemoveProductFunctionRecords(productId, productDeletionDateTime_Utc);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("CollectService : Cannot remove product function records error: " + ex.Message);
            }
        }

        private void ClearProductWmlogs(string productId, DateTime productDeletionDateTime_Utc)
        {
            try
            {
                using (var scope = _rootServiceProvider.CreateScope())
                {
                    var wmlogBL = scope.ServiceProvider.GetService<WmlogBL>();
                    wmlogBL.RemoveProductWmlogs(productId, productDeletionDateTime_Utc);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("CollectService : Cannot remove product wmlog error: " + ex.Message);
            }
        }

        private void ClearProductSyslogs(string productId, DateTime productDeletionDateTime_Utc)
        {
            try
            {
                using (var scope = _rootServiceProvider.CreateScope())
                {
                    var syslogBL = scope.ServiceProvider.GetService<SyslogBL>();
                    syslogBL.RemoveProductSyslogs(productId, productDeletionDateTime_Utc);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("CollectService : Cannot remove product syslogs error: " + ex.Message);
            }
        }

        /// <summary>
        /// After a removal, refreshes pending updates, reloads the alarm setting cache and
        /// refreshes notifications so they no longer refer to the product.
        /// </summary>
        private void HandleProductDeletion()
        {
            try
            {
                using (var scope = _rootServiceProvider.CreateScope())
                {
                    var updateBL = scope.ServiceProvider.GetService<UpdateBL>();
                    updateBL.HandleUpdateChanges();
                    var alarmSettingBL = scope.ServiceProvider.GetService<AlarmSettingBL>();
                    alarmSettingBL.ReinitCache(true);
                    var notificationBL = scope.ServiceProvider.GetService<NotificationBL>();
                    notificationBL.HandleNotificationChanges();
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("CollectService : Cannot handle product deletion error: " + ex.Message);
            }
        }


        #region Direct Ping 

        /// <summary>
        /// Pings known products through a new PingJob bound to the shared scope. Unknown ids are
        /// answered at once with an InformationNoLog response; the result lists those first, then
        /// the ping results.
        /// </summary>
        public List<PingResponse> GetPingStatus(List<string> productIds)
        {
            var response = new List<PingResponse>();
            var pingRequests = new List<PingRequest>();

            productIds.ForEach((productId) =>
            {
                bool okGet = _productId2Products.TryGetValue(productId, out var storedProduct);
                if (okGet && storedProduct != null)
                {
                    pingRequests.Add(new PingRequest()
                    {
                        ProductId = productId,
                        ProductIPAddress = storedProduct.IPAddress,
                        ProductInterfaceIPAddress = storedProduct.InterfaceIPAddress,
                    });
                }
                else
                {
                    response.Add(new PingResponse(productId, $"The product " + productId + " is unknown.", ELogItem.InformationNoLog));
                }
            });

            var job = new PingJob();
            job.Initialize(_collectScope);
            response.AddRange(job.GetPingStatus(pingRequests));

            return response;
        }

        #endregion

        #region Direct Remote Discovery

        /// <summary>
        /// Scans an IP range for SNMP products through a one-off RemoteDiscoveryJob and returns the
        /// new, firmware-supported ones as candidates. Candidates from the previous scan are
        /// discarded first; nothing is saved until SaveRemoteProduct.
        /// </summary>
        public List<Server.Models.Product> GetRemoteProducts(string beginningIPAddress, string endingIPAddress)
        {
            _remoteProductId2RemoteProductObjects.Clear();

            var job = new Jobs.Fetching.RemoteDiscoveryJob();
            job.Initialize(_collectScope);
            var snmpRemoteProductDataFetchingResponses = job.GetRemoteProducts(beginningIPAddress, endingIPAddress);

            HandleRemoteDiscoveryResponse(snmpRemoteProductDataFetchingResponses);

            var remoteProducts = _remoteProductId2RemoteProductObjects.Values.ToList();
            return remoteProducts;
        }

        /// <summary>
        /// Keeps the first response per product id, drops ids already cached, and turns the rest
        /// into candidates.
        /// </summary>
        internal void HandleRemoteDiscoveryResponse(List<SnmpRemoteProductDataFetchingResponse> snmpRemoteProductDataFetchingReponses)
        {
            var storedProductIds = _productId2Products.Keys.ToList();

            // When the scan returns the same ProductId twice, only the first response is kept.
            var snmpRemoteProductIdRemoteProductsObjects = snmpRemoteProductDataFetchingReponses.GroupBy(response => response.ProductId).ToDictionary(group => group.Key, group => group.First());
            var newDetectedRemoteProductIds = snmpRemoteProductIdRemoteProductsObjects.Keys.Except(storedProductIds, StringComparer.Ordinal).ToList();

            // Handle new Remote discovered Snmp Upgraded products
            var newDetectedSnmpDataFetchingReponses = newDetectedRemoteProductIds.Select((productId) => snmpRemoteProductIdRemoteProductsObjects[productId]).ToList();
            if (newDetectedSnmpDataFetchingReponses.Any())
            {
                AddRemoteProducts(newDetectedSnmpDataFetchingReponses);
            }
        }

        /// <summary>
        /// Builds candidate products from SNMP scan responses with supported firmware, marked
        /// SNMP-reachable and not UDAP-reachable, and puts them in the candidate dictionary unless
        /// the id is already there.
        /// </summary>
        private void AddRemoteProducts(List<SnmpRemoteProductDataFetchingResponse> snmpRemoteProductDataFetchingReponses)
        {
            var newProducts = new List<Product>();

            snmpRemoteProductDataFetchingReponses.ForEach((snmpRemoteProductDataFetchingReponse) =>
            {
                var productRange = _catalogBL.GetCatalog(snmpRemoteProductDataFetchingReponse.ProductCode)?.Range ?? "";
                var isProductTelemetrySupported = _catalogBL.DoesProductSupportTelemetry(snmpRemoteProductDataFetchingReponse.ProductCode, snmpRemoteProductDataFetchingReponse.FirmwareVersion);
                var isProductGpsSupported = _catalogBL.DoesProductSupportGps(snmpRemoteProductDataFetchingReponse.ProductCode);

                if (IsRemoteProductFirmwareSupported(snmpRemoteProductDataFetchingReponse))
                {
                    newProducts.Add(new Product()
                    {
                        Id = snmpRemoteProductDataFetchingReponse.ProductId,
                        MACAddress = snmpRemoteProductDataFetchingReponse.MACAddress,
                        Description = snmpRemoteProductDataFetchingReponse.Description,
                        FirmwareId = snmpRemoteProductDataFetchingReponse.FirmwareId,
                        FirmwareName = snmpRemoteProductDataFetchingReponse.FirmwareName,
                        FirmwareVersion = snmpRemoteProductDataFetchingReponse.FirmwareVersion,
                        FirmwareExtension = snmpRemoteProductDataFetchingReponse.FirmwareExtension,
                        ProductCode = snmpRemoteProductDataFetchingReponse.ProductCode,
                        InterfaceIPAddress = snmpRemoteProductDataFetchingReponse.ProductInterfaceIPAddress,
                        InterfaceName = snmpRemoteProductDataFetchingReponse.ProductInterfaceName,
                        IsSupported = IsRemoteProductCatalogSupported(snmpRemoteProductDataFetchingReponse),
                        IsUdapReachable = false,
                        IsSnmpReachable = true,
                        IPAddress = snmpRemoteProductDataFetchingReponse.ProductIPAddress,
                        IPGateway = snmpRemoteProductDataFetchingReponse.ProductIPGateway,
                        IPMask = snmpRemoteProductDataFetchingReponse.ProductIPMask,
                        IsDhcpEnabled = snmpRemoteProductDataFetchingReponse.ProductIsDhcpEnabled,
                        IsGpsSupported = isProductGpsSupported,
                        Range = productRange,
                        IsNew = !_currentOperationalSetting.IsAutoValidationEnabled,
                        IsConfigurationHashValid = true,
                        HasNewConfiguration = !string.IsNullOrEmpty(productRange),
                        DetectionDateTime_Utc = DateTime.UtcNow,
                        DiscoveryDateTime_Utc = DateTime.UtcNow,
                        IsTelemetrySupported = isProductTelemetrySupported,
                        IsTelemetrySettingChecked = false,
                        IsTelemetrySettingCompatible = false,
                        IsTelemetrySettingValid = false,
                        IsTelemetrySessionActive = false,
                    });
                }
            });
            newProducts.ForEach((product) =>
            {
                if (!_remoteProductId2RemoteProductObjects.ContainsKey(product.Id))
                {
                    _remoteProductId2RemoteProductObjects.TryAdd(product.Id, product);
                }
            });
        }

        private bool IsRemoteProductCatalogSupported(SnmpRemoteProductDataFetchingResponse snmpRemoteProductDataFetchingReponse)
        {
            return _catalogBL.GetCatalog(snmpRemoteProductDataFetchingReponse.ProductCode) != null;
        }

        private bool IsRemoteProductFirmwareSupported(SnmpRemoteProductDataFetchingResponse snmpRemoteProductDataFetchingReponse)
        {
            return _catalogBL.IsFirmwareSupported(snmpRemoteProductDataFetchingReponse.FirmwareId);
        }

        /// <summary>
        /// Moves a scanned candidate into the main cache and database. It fails with a message when
        /// the id was not in the last scan or is already cached. Unlike SaveProducts, no alarm or
        /// new-product log is raised, and the candidate stays in the scan dictionary.
        /// </summary>
        public bool SaveRemoteProduct(string productId, out string errorMessage)
        {
            try
            {
                errorMessage = "";
                bool okGetSnmpUpgradedProduct = _remoteProductId2RemoteProductObjects.TryGetValue(productId, out Product? remoteProduct);
                if (okGetSnmpUpgradedProduct && remoteProduct != null)
                {
                    var productSaved = _productId2Products.ContainsKey(productId);
                    if (!productSaved)
                    {
                        using (var scope = _rootServiceProvider.CreateScope())
                        {
                            var productBL = scope.ServiceProvider.GetService<ProductBL>();
                            // The product is written to the database only when it was actually
                            // added to the cache; true is returned either way.
                            var okAdd = _productId2Products.TryAdd(productId, remoteProduct);
                            if (okAdd)
                            {
                                productBL.AddProduct(remoteProduct);
                            }
                            return true;
                        }
                    }
                    else
                    {
                        errorMessage = "Remote product id already saved.";
                        return false;
                    }
                }
                else
                {
                    errorMessage = "Unknown remote product id.";
                    return false;
                }
            }
            catch (Exception ex)
            {
                errorMessage = "Error : " + ex.Message;
                return false;
            }
        }
        #endregion

        #region Direct Wifi scan

        /// <summary>
        /// Fetches a live Wi-Fi scan for a cached product, or returns an empty list for an unknown
        /// id. Each result's physical label is replaced by the Label of the cached element whose
        /// name ends with that label, or by an empty string when none matches; a label "1" matches
        /// an element named "wifi1".
        /// </summary>
        public async Task<List<SnmpWifiScanData>> GetCurrentWifiScanData(string productId)
        {
            var currentWifiScanResponse = new List<SnmpWifiScanData>();

            bool okGet = _productId2Products.TryGetValue(productId, out var storedProduct);

            if (okGet && storedProduct != null)
            {
                var jobCurrentWifiScanFetching = new CurrentWifiScanFetchingJob();
                var snmpRequest = new SnmpRequest()
                {
                    ProductId = storedProduct.Id,
                    ProductMACAddress = storedProduct.MACAddress,
                    ProductIPAddress = storedProduct.IPAddress,
                    ProductRange = storedProduct.Range,
                    ProductFirmwareExtension = storedProduct.FirmwareExtension,
                    ProductInterfaceIPAddress = storedProduct.InterfaceIPAddress
                };
                jobCurrentWifiScanFetching.Initialize(_collectScope);
                currentWifiScanResponse = await jobCurrentWifiScanFetching.GetWifiScanData(snmpRequest);

                currentWifiScanResponse.ForEach((snmpWifiScanResponse) =>
                {
                    var phLabel = snmpWifiScanResponse.PhysicalLabel;
                    snmpWifiScanResponse.PhysicalLabel = "";
                    bool okGet = _productId2Elements.TryGetValue(productId, out var cachedElements);
                    if (okGet)
                    {
                        foreach (var element in cachedElements)
                        {
                            var storedElementName = element.Name.Substring(element.Name.Length - 1);
                            if (storedElementName == phLabel)
                            {
                                snmpWifiScanResponse.PhysicalLabel = element.Label;
                                // This return ends only the current result's lambda; the remaining
                                // results are still processed.
                                return;
                            }
                        }
                    }
                });
            }

            return currentWifiScanResponse;
        }


        #endregion

        #region Direct Led Tracking

        /// <summary>
        /// Sends LED tracking requests for known products and reports unknown ids as not sent.
        /// Duration is 0 when deactivating; when activating it is the given value, else the
        /// configured LEDTrackingDuration_M, else 1.
        /// </summary>
        public List<LedTrackingUpdateResponse> UpdateLedTrackingStatus(List<string> productIds, bool isActive, int? duration)
        {
            var ledTrackingUpdateResponses = new List<LedTrackingUpdateResponse>();

            var nonNullableDuration = 0;
            if (isActive)
            {
                if (duration.HasValue)
                {
                    nonNullableDuration = duration.Value;
                }
                else
                {
                    nonNullableDuration = _currentOperationalSetting.LEDTrackingDuration_M ?? 1;
                }
            }

            var ledTrackingUpdateRequests = new List<LedTrackingUpdateRequest>();
            productIds.ForEach((productId) =>
            {
                bool okGet = _productId2Products.TryGetValue(productId, out var storedProduct);
                if (okGet && storedProduct != null)
                {
                    ledTrackingUpdateRequests.Add(new LedTrackingUpdateRequest()
                    {
                        ProductId = productId,
                        ProductIPAddress = storedProduct.IPAddress,
                        ProductInterfaceIPAddress = storedProduct.InterfaceIPAddress,
                        ProductInterfaceName = storedProduct.InterfaceName,
                        IsUdapReachable = storedProduct.IsUdapReachable,
                        IsSnmpReachable = storedProduct.IsSnmpReachable,
                        ProductRange = storedProduct.Range,
                        ProductFirmwareExtension = storedProduct.FirmwareExtension,
                        ProductMACAddress = storedProduct.MACAddress,
                        Duration = nonNullableDuration,
                    });
                }
                else
                {
                    ledTrackingUpdateResponses.Add(new LedTrackingUpdateResponse() { ProductId = productId, IsSent = false, ErrorMessge = $"The product " + productId + " is unknown." });
                }
            });

            var job = new LedTrackingJob();
            job.Initialize(_collectScope);
            ledTrackingUpdateResponses.AddRange(job.UpdateLedTrackingStatus(ledTrackingUpdateRequests));

            return ledTrackingUpdateResponses;
        }

        #endregion

        #region Direct current Association

        /// <summary>
        /// Returns live associations for one function. With an active telemetry session the cached
        /// telemetry associations with the function's BSsid are used; otherwise the device is
        /// queried over SNMP. Unknown products or functions yield an empty list.
        /// </summary>
        public async Task<List<FunctionState>> GetCurrentAssociations(string productId, int functionId)
        {
            var currentAssociations = new List<FunctionState>();
            bool okGetProduct = _productId2Products.TryGetValue(productId, out var storedProduct);
            if (okGetProduct && storedProduct != null)
            {
                bool okGetFunctions = _productId2Functions.TryGetValue(productId, out var storedFunctions);
                if (okGetFunctions)
                {
                    // Sum of association counts over all the product's functions, null counting as
                    // 0; counts 3, null and 2 give 5. It is passed to the SNMP query.
                    int storedProductAssociationNumber = storedFunctions.Sum(f => f.AssociationsNumber.GetValueOrDefault());
                    var storedFunction = storedFunctions.FirstOrDefault((function) => function.Id == functionId);
                    if (storedFunction != null)
                    {
                        if (storedProduct.IsTelemetrySessionActive)
                        {
                            var storedTelemetryFunctionStates = GetCurrentTelemetryAssociations(storedProduct, storedFunction);
                            storedTelemetryFunctionStates.ForEach((currentTelemetryAssociation) =>
                            {
                                currentAssociations.Add(new FunctionState(currentTelemetryAssociation));
                            });
                        }
                        else
                        {
                            var storedSnmpFunctionStates = await GetCurrentSnmpAssociations(storedProduct, storedFunction, storedProductAssociationNumber);
                            storedSnmpFunctionStates.ForEach((currentSnmpAssociation) =>
                            {
                                currentAssociations.Add(new FunctionState(currentSnmpAssociation));
                            });
                        }
                    }
                }
            }
            return currentAssociations;
        }

        /// <summary>
        /// Queries a function's current associations through a one-off job bound to the shared
        /// scope.
        /// </summary>
        private async Task<List<SnmpFunctionState>> GetCurrentSnmpAssociations(Product storedProduct, Function storedFunction, int productAssociationsNumber)
        {
            var snmpFunctionCurrentLinkFetchingRequest = new SnmpFunctionCurrentLinkFetchingRequest()
            {
                ProductId = storedProduct.Id,
                ProductMACAddress = storedProduct.MACAddress,
                ProductIPAddress = storedProduct.IPAddress,
                ProductRange = storedProduct.Range,
                ProductFirmwareExtension = storedProduct.FirmwareExtension,
                ProductInterfaceIPAddress = storedProduct.InterfaceIPAddress,
                FunctionId = storedFunction.Id,
                Ssid = storedFunction.Ssid,
                BSsid = storedFunction.BSsid,
                ProductAssociationsNumber = productAssociationsNumber,
            };

            var job = new CurrentAssociationFetchingJob();
            job.Initialize(_collectScope);
            var currentStoredAssociationResponse = await job.GetCurrentAssociations(snmpFunctionCurrentLinkFetchingRequest);
            return currentStoredAssociationResponse;
        }

        /// <summary>
        /// Copies the cached associations whose BSsid equals the function's BSsid into a new list;
        /// a product without a cache entry yields an empty list.
        /// </summary>
        private List<TelemetryFunctionState> GetCurrentTelemetryAssociations(Product storedProduct, Function storedFunction)
        {
            var currentTelemetryAssociations = new List<TelemetryFunctionState>();
            bool okGet = _productId2CurrentTelemetryAssociations.TryGetValue(storedProduct.Id, out var cachedTelemetryAssociations);
            if (okGet)
            {
                cachedTelemetryAssociations.ForEach((cachedTelemetryAssociation) =>
                {
                    if (cachedTelemetryAssociation.BSsid == storedFunction.BSsid)
                    {
                        currentTelemetryAssociations.Add(cachedTelemetryAssociation);
                    }
                });
            }
            return currentTelemetryAssociations;
        }

        #endregion

        #region Direct current Mesh

        /// <summary>
        /// Returns live mesh links for one function, from the telemetry cache during an active
        /// session or from an SNMP query otherwise. Each link's ProductId is resolved from its MAC
        /// address through the cached elements, or set to an empty string.
        /// </summary>
        public async Task<List<MeshLinkData>> GetCurrentMeshLinks(string productId, int functionId)
        {
            var currentMeshLinks = new List<MeshLinkData>();
            bool okGetProduct = _productId2Products.TryGetValue(productId, out var storedProduct);
            if (okGetProduct && storedProduct != null)
            {
                bool okGetFunctions = _productId2Functions.TryGetValue(productId, out var storedFunctions);
                if (okGetFunctions)
                {
                    int storedProductAssociationNumber = storedFunctions.Sum(f => f.AssociationsNumber.GetValueOrDefault());
                    var storedFunction = storedFunctions.FirstOrDefault((function) => function.Id == functionId);
                    if (storedFunction != null)
                    {
                        if (storedProduct.IsTelemetrySessionActive)
                        {
                            var storedTelemetryMeshLinks = GetCurrentTelemetryMeshLinks(storedProduct, storedFunction);
                            storedTelemetryMeshLinks.ForEach((currentTelemetryMeshLink) =>
                            {
                                // The telemetry link objects are the cached instances, so this
                                // assignment also changes the cache.
                                currentTelemetryMeshLink.ProductId = GetProdcutIdFromElementMacAddress(currentTelemetryMeshLink.MACAddress) ?? "";
                                currentMeshLinks.Add(new MeshLinkData(currentTelemetryMeshLink));
                            });
                        }
                        else
                        {
                            var storedSnmpMeshLinks = await GetCurrentSnmpMeshLinks(storedProduct, storedFunction, storedProductAssociationNumber);
                            storedSnmpMeshLinks.ForEach((currentSnmpMeshLink) =>
                            {
                                currentSnmpMeshLink.ProductId = GetProdcutIdFromElementMacAddress(currentSnmpMeshLink.MACAddress) ?? "";
                                currentMeshLinks.Add(new MeshLinkData(currentSnmpMeshLink));
                            });
                        }
                    }
                }
            }
            return currentMeshLinks;
        }

        /// <summary>
        /// Queries a function's current mesh links through a one-off job bound to the shared scope.
        /// </summary>
        private async Task<List<SnmpMeshLinkData>> GetCurrentSnmpMeshLinks(Product storedProduct, Function storedFunction, int productAssociationsNumber)
        {
            var snmpFunctionCurrentLinkFetchingRequest = new SnmpFunctionCurrentLinkFetchingRequest()
            {
                ProductId = storedProduct.Id,
                ProductMACAddress = storedProduct.MACAddress,
                ProductIPAddress = storedProduct.IPAddress,
                ProductRange = storedProduct.Range,
                ProductFirmwareExtension = storedProduct.FirmwareExtension,
                ProductInterfaceIPAddress = storedProduct.InterfaceIPAddress,
                FunctionId = storedFunction.Id,
                Ssid = storedFunction.Ssid,
                BSsid = storedFunction.BSsid,
                ProductAssociationsNumber = productAssociationsNumber,
            };

            var job = new CurrentMeshLinkFetchingJob();
            job.Initialize(_collectScope);
            var currentStoredMeshLinkResponse = await job.GetCurrentMeshLinks(snmpFunctionCurrentLinkFetchingRequest);
            return currentStoredMeshLinkResponse;
        }

        /// <summary>
        /// Returns every cached mesh link of the product, without filtering by function, copied
        /// into a new list.
        /// </summary>
        private List<TelemetryMeshLinkData> GetCurrentTelemetryMeshLinks(Product storedProduct, Function storedFunction)
        {
            var currentTelemetryMeshLinks = new List<TelemetryMeshLinkData>();
            bool okGet = _productId2CurrentTelemetryMeshLinks.TryGetValue(storedProduct.Id, out var cachedTelemetryMeshLinks);
            if (okGet)
            {
                cachedTelemetryMeshLinks.ForEach((cachedTelemetryMeshLink) =>
                {
                    currentTelemetryMeshLinks.Add(cachedTelemetryMeshLink);
                });
            }
            return currentTelemetryMeshLinks;
        }

        #endregion

        #region Direct Configuration File

        /// <summary>
        /// Downloads the current configuration file of a cached product and tags it with the
        /// product code and firmware name; an unknown id returns null.
        /// </summary>
        public async Task<SnmpProductConfigurationFileDownloadResponse?> DownloadConfigurationFile(string productId)
        {
            SnmpProductConfigurationFileDownloadResponse? response = null;

            bool okGet = _productId2Products.TryGetValue(productId, out var storedProduct);
            if (okGet && storedProduct != null)
            {
                var snmpConfigurationFileUploadJob = new ConfigurationFileUploadJob();
                var snmpRequest = new SnmpRequest()
                {
                    ProductId = storedProduct.Id,
                    ProductMACAddress = storedProduct.MACAddress,
                    ProductIPAddress = storedProduct.IPAddress,
                    ProductRange = storedProduct.Range,
                    ProductFirmwareExtension = storedProduct.FirmwareExtension,
                    ProductInterfaceIPAddress = storedProduct.InterfaceIPAddress
                };
                snmpConfigurationFileUploadJob.Initialize(_collectScope);
                response = await snmpConfigurationFileUploadJob.GetCurrentConfigurationFile(snmpRequest);
                response.ProductCode = storedProduct.ProductCode;
                response.ProductModel = storedProduct.FirmwareName;
            }

            return response;
        }

        /// <summary>
        /// Uploads a reference configuration to a cached product, passing the file data with the
        /// product's support, conflict and reachability flags; an unknown id returns null.
        /// </summary>
        public async Task<SnmpProductConfigurationFileUploadResponse?> UploadConfigurationFile(string productId, ReferenceConfiguration referenceConfiguration)
        {
            SnmpProductConfigurationFileUploadResponse? respones = null;

            bool okGet = _productId2Products.TryGetValue(productId, out var storedProduct);
            if (okGet && storedProduct != null)
            {
                var snmpConfigurationFileUploadJob = new ConfigurationFileUploadJob();
                var updateConfigurationFileUploadRequest = new Jobs.Tools.Update.UpdateConfigurationFileUploadRequest()
                {
                    ProductId = storedProduct.Id,
                    ProductMACAddress = storedProduct.MACAddress,
                    ProductIPAddress = storedProduct.IPAddress,
                    ProductRange = storedProduct.Range,
                    ProductFirmwareExtension = storedProduct.FirmwareExtension,
                    ProductInterfaceIPAddress = storedProduct.InterfaceIPAddress,
                    ProductIsSupported = storedProduct.IsSupported,
                    ProductHasIPConflict = storedProduct.HasIPConflict,
                    ProductIsSnmpReachable = storedProduct.IsSnmpReachable,
                    ReferenceConfigurationId = referenceConfiguration.Id,
                    ConfigurationFileData = referenceConfiguration.Data,
                    ConfigurationFileSize = referenceConfiguration.Size,
                };
                snmpConfigurationFileUploadJob.Initialize(_collectScope);
                respones = await snmpConfigurationFileUploadJob.UploadConfigurationFile(updateConfigurationFileUploadRequest);
            }

            return respones;
        }

        #endregion

        #region Direct Grouping

        /// <summary>
        /// Empties a group: each cached member's GroupId is cleared, the group entry is removed and
        /// its list cleared, then the members are saved. An unknown group saves nothing.
        /// </summary>
        public void ClearGroupContent(int groupId)
        {
            var updatedStoredProducts = new List<Product>();
            bool okGetMembers = _groupId2ProductIds.TryGetValue(groupId, out var memberIds);
            if (okGetMembers && memberIds != null)
            {
                memberIds.ForEach((productId) =>
                {
                    bool okGetProduct = _productId2Products.TryGetValue(productId, out var storedProduct);
                    if (okGetProduct && storedProduct != null)
                    {
                        storedProduct.GroupId = null;
                        updatedStoredProducts.Add(storedProduct);
                    }
                });
                bool okRemoveGroup = _groupId2ProductIds.TryRemove(groupId, out var removedMemberIds);
                if (okRemoveGroup && removedMemberIds != null)
                {
                    removedMemberIds.Clear();
                }
            }
            UpdateStoredProducts(updatedStoredProducts);
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the cached membership list.
        /// </summary>
        public List<string> GetGroupedProductIds(int groupId)
        {
            List<string> groupedProductIds = new List<string>();
            bool okGet = _groupId2ProductIds.TryGetValue(groupId, out var storedGroupedProductIds);
            if (okGet && storedGroupedProductIds != null)
            {
                groupedProductIds.AddRange(storedGroupedProductIds);
            }
            return groupedProductIds;
        }

        /// <summary>
        /// Sets the members of a group. For an existing group only the difference is applied: with
        /// members {A,B} and input {B,C}, C joins and A leaves. A joining product is first removed
        /// from its previous group's list. Unknown ids are skipped, and changed products are saved.
        /// </summary>
        public void UpdateGroupedProducts(int groupId, List<string> productIds)
        {
            var updatedStoredProducts = new List<Product>();
            bool okGet = _groupId2ProductIds.TryGetValue(groupId, out var storedGroupedProductIds);
            if (okGet && storedGroupedProductIds != null)
            {
                var deltaAddedProductIds = productIds.Except(storedGroupedProductIds, StringComparer.Ordinal).ToList();
                var deltaDeletedProductIds = storedGroupedProductIds.Except(productIds, StringComparer.Ordinal).ToList();

                deltaAddedProductIds.ForEach((productId) =>
                {
                    bool okGetProduct = _productId2Products.TryGetValue(productId, out var storedProduct);
                    if (okGetProduct && storedProduct != null)
                    {
                        if (storedProduct.GroupId != null)
                        {
                            bool okGetMembers = _groupId2ProductIds.TryGetValue(storedProduct.GroupId.Value, out var memberIds);
                            if (okGetMembers && memberIds != null)
                            {
                                memberIds.Remove(productId);
                            }
                        }
                        storedProduct.GroupId = groupId;
                        storedGroupedProductIds.Add(productId);
                        updatedStoredProducts.Add(storedProduct);
                    }
                });
                deltaDeletedProductIds.ForEach((productId) =>
                {
                    bool okGetProduct = _productId2Products.TryGetValue(productId, out var storedProduct);
                    if (okGetProduct && storedProduct != null)
                    {
                        storedProduct.GroupId = null;
                        storedGroupedProductIds.Remove(productId);
                        updatedStoredProducts.Add(storedProduct);
                    }
                });
            }
            else
            {
                // For a group not cached yet, each known product is moved into it.
                productIds.ForEach((productId) =>
                {
                    bool okGetProduct = _productId2Products.TryGetValue(productId, out var storedProduct);
                    if (okGetProduct && storedProduct != null)
                    {
                        if (storedProduct.GroupId != null)
                        {
                            bool okGetMembers = _groupId2ProductIds.TryGetValue(storedProduct.GroupId.Value, out var memberIds);
                            if (okGetMembers && memberIds != null)
                            {
                                memberIds.Remove(productId);
                            }
                        }
                        storedProduct.GroupId = groupId;
                        updatedStoredProducts.Add(storedProduct);
                    }
                });
                // The caller's list itself becomes the member list, unknown ids included, so later
                // changes to it by the caller change the cache.
                _ = _groupId2ProductIds.TryAdd(groupId, productIds);
            }
            UpdateStoredProducts(updatedStoredProducts);
        }

        #endregion
    }
}
