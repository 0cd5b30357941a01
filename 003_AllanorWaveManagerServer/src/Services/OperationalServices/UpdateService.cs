/*
 * Runs pending device updates on a five-second timer: firmware, IPv4 address, SSID, channel, HTTPS
 * certificate and telemetry setting updates, loaded through UpdateBL. Initialize loads the current
 * operational setting and merges the active updates into an in-memory list of jobs. Each timer
 * tick sorts that list by next attempt time, moves due jobs into a running list that holds at most
 * one job per product, and starts them without waiting. Each started job marks its update in
 * progress, builds a request from the product held by CollectService, runs, and persists its
 * status. It then leaves the running list, and also the active list once it has succeeded or
 * failed or its product is gone. Both lists are guarded by one static lock, which is taken by the
 * selection, start, merge and removal code.
 */
using Microsoft.Extensions.DependencyInjection;
using Allanor.WaveManager.Server.Models;
using Allanor.WaveManager.Server.Services.BusinessLogicServices;
using Allanor.WaveManager.Server.Services.Jobs.Updates;
using Allanor.WaveManager.Server.Services.Jobs.Tools.Update;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Server.Services.OperationalServices
{
    /// <summary>
    /// The lifecycle is Initialize, then Start to begin ticking and Stop to end it; the internal
    /// methods are the entry points for reacting to setting, update-list and product changes.
    /// </summary>
    public class UpdateService : IOperationalService
    {
        private readonly IServiceProvider _rootServiceProvider;
        private readonly ILogger<UpdateService> _logger;

        /// <summary>
        /// This is the cap checked before each addition in PrepareUpdateJobToExecute. Because the
        /// test is Count &gt; 10, an addition still happens at a count of 10, so a tick can leave
        /// up to eleven jobs in the running list.
        /// </summary>
        private static int UpdateJobPerIterationNumber = 10;

        /// <summary>
        /// A long-lived scope, created once in Initialize and handed to every job constructor. The
        /// scopes that each merge or status write creates are short-lived and disposed right away.
        /// </summary>
        private IServiceScope _updateScope;
        /// <summary>
        /// Holds every update known to be pending, one job per update Id. SortUpdates puts it in
        /// ascending next-attempt order at the start of each tick, while merges only append to it.
        /// </summary>
        private List<BaseUpdateJob> _sortedActiveUpdateJobs { get; set; } = [];
        /// <summary>
        /// Holds the jobs picked for execution, at most one per update Id and per ProductId. An
        /// entry stays until its Execute call finishes or the product's jobs are dropped.
        /// </summary>
        private List<BaseUpdateJob> _runningUpdateJobs { get; set; } = [];
        private OperationalSettingBL _operationalSettingBL;
        /// <summary>
        /// This object is passed to every job execution. HandleOperationalSettingChanges replaces
        /// it, so a job already running keeps the object it was given.
        /// </summary>
        private OperationalSetting _currentOperationalSetting;

        private CollectService _collectService;

        public UpdateService(IServiceProvider serviceProvider,ILogger<UpdateService> logger)
        {
            _rootServiceProvider = serviceProvider;
            _logger = logger;
        }

        public int InitializationOrder => 3;

        public string Name => "UpdateService";

        public void Initialize()
        {
            _logger.LogDebug("UpdateService is initialized.");
            // Order matters here: the scope, setting and CollectService must exist before
            // MergeUpdatesFromDB, because every new job receives _updateScope and later ticks use
            // the other two.
            _updateScope = _rootServiceProvider.CreateScope();
            _operationalSettingBL = _rootServiceProvider.GetRequiredService<OperationalSettingBL>();
            _currentOperationalSetting = _operationalSettingBL.GetCurrentOperationalSetting();
            _collectService = _rootServiceProvider.GetRequiredService<CollectService>();
            MergeUpdatesFromDB();
        }

        public void Start()
        {
            _logger.LogDebug("UpdateService is started.");
            if (_updateTimer == null)
            {
                // A due time of 0 fires DoWork at once, then every 5000 ms on a thread-pool
                // thread. The null check keeps a second Start from creating another timer, and the
                // static field is shared by all instances.
                _updateTimer = new Timer(DoWork, null, 0, 5000);
            }
        }

        public void Stop()
        {
            _logger.LogInformation("UpdateService is stopped.");
            // Start must have run first, since the timer is used here without a null check.
            // Setting it to null lets a later Start create a fresh timer.
            _updateTimer.Dispose();
            _updateTimer = null;
        }

        internal void HandleOperationalSettingChanges()
        {
            _logger.LogDebug("UpdateService : Operational Setting Updated.");
            // Only the cached object is swapped; the lists are untouched, and jobs started from
            // the next tick on get the new setting.
            _currentOperationalSetting = _operationalSettingBL.GetCurrentOperationalSetting();
        }

        internal void HandleUpdateListChanges()
        {
            _logger.LogDebug("UpdateService : Update List Updated.");
            // Existing Ids only get their next attempt time refreshed and new Ids are appended.
            // Updates no longer returned as active are removed only by the Remove methods, not
            // here.
            MergeUpdatesFromDB();
        }

        private void DoWork(object? state)
        {
            // Selection runs on every tick; execution is skipped when the running list is empty
            // after selection.
            PrepareUpdateJobToExecute();
            if (_runningUpdateJobs.Count != 0)
            {
                ExecuteUpdateJobs();
            }
        }

        private void PrepareUpdateJobToExecute()
        {
            lock (lockobj)
            {
                // Sorting first is what makes the early break below valid: once one job is not yet
                // due, every later job is not due either.
                SortUpdates();
                var now = DateTime.UtcNow;
                for (int i = 0; i < _sortedActiveUpdateJobs.Count; i++)
                {
                    // A job due exactly now counts as not yet due because of the >= test, so it
                    // waits for the next tick, five seconds later.
                    if (_sortedActiveUpdateJobs[i].Update.NextAttemptExecutionDateTime_Utc >= now)
                    {
                        break;
                    }
                    // Skips a job that is already running, and any job for a product that already
                    // has a running job. The running list therefore holds at most one job per
                    // product, and the skipped job stays early in the order for a later tick.
                    if (!_runningUpdateJobs.Any(baseUpdateJob => baseUpdateJob.Update.Id == _sortedActiveUpdateJobs[i].Update.Id || baseUpdateJob.Update.ProductId == _sortedActiveUpdateJobs[i].Update.ProductId))
                    {
                        // This ends the whole selection for this tick; the remaining due jobs wait
                        // for later ticks.
                        if (_runningUpdateJobs.Count > UpdateJobPerIterationNumber)
                        {
                            break;
                        }
                        _runningUpdateJobs.Add(_sortedActiveUpdateJobs[i]);
                    }
                }
            }
        }

        private async Task Execute(BaseUpdateJob updateJob)
        {
            // Kept so that a failure can put the in-memory status back to what it was before this
            // attempt.
            var previousStatus = updateJob.Update.Status;
            try
            {
                using (var _scope = _rootServiceProvider.CreateScope())
                {
                    // These four changes are persisted before the job runs. The InProgress status
                    // is also what keeps ExecuteUpdateJobs from starting this job a second time
                    // while it runs.
                    updateJob.Update.Status = EUpdateStatus.InProgress;
                    updateJob.Update.StatusDetails = "";
                    updateJob.Update.AttemptsNumber++;
                    updateJob.Update.NextAttemptExecutionDateTime_Utc = DateTime.UtcNow;
                    // The write happens only while the update is still in the active list; see
                    // UpdateUpdateStatus.
                    UpdateUpdateStatus(updateJob.Update);
                    var product = _collectService.GetProduct(updateJob.Update.ProductId);
                    // A missing product, or one whose deletion is in progress, ends this update:
                    // it is dropped from the active list without running.
                    if (product != null && product.IsDeletionInProgress == false)
                    {
                        // Copies the product's current values into the request, so the job works
                        // from these copied values rather than from the product object itself.
                        var updateRequest = new UpdateRequest
                        {
                            ProductId = product.Id,
                            ProductMACAddress = product.MACAddress,
                            ProductIPAddress = product.IPAddress,
                            ProductRange = product.Range,
                            ProductFirmwareExtension = product.FirmwareExtension,
                            ProductInterfaceIPAddress = product.InterfaceIPAddress,
                            ProductInterfaceName = product.InterfaceName,
                            ProductCode = product.ProductCode,
                            ProductIsSupported = product.IsSupported,
                            ProductIsSnmpReachable = product.IsSnmpReachable,
                            ProductIsUdapReachable = product.IsUdapReachable,
                            ProductHasIPConflict = product.HasIPConflict,
                            ProductIsGpsSupported = product.IsGpsSupported,
                            ProductDescription = product.ToString()
                        };
                        // The job sets the resulting status; the service only reacts to Succeeded
                        // and Failed below.
                        await updateJob.ExecuteAsync(_currentOperationalSetting, updateRequest);
                        UpdateUpdateStatus(updateJob.Update);
                        // Succeeded and Failed are final and drop the update from memory. Any
                        // other status keeps it active, so a later tick can run it again once its
                        // next attempt time has passed.
                        if (updateJob.Update.Status == EUpdateStatus.Succeeded || updateJob.Update.Status == EUpdateStatus.Failed)
                        {
                            RemoveUpdateJob(updateJob.Update.Id);
                        }
                        if (updateJob.Update.Status == EUpdateStatus.Succeeded)
                        {
                            // Only a success is reported to CollectService, together with the log
                            // message the job produced.
                            _collectService.HandleUpdateChanges(product.Id, updateJob.UpdateLogMessage);
                        }
                    }
                    else
                    {
                        RemoveUpdateJob(updateJob.Update.Id);

                    }
                    // Reached on every path that does not throw. It frees the product, so its next
                    // update can be selected on a later tick.
                    RemoveRunningUpdateJob(updateJob.Update.Id);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"UpdateService : Cannot execute the update job, error: " + ex.Message);
                // Restores the status only if it is still InProgress. For example, an attempt that
                // threw inside ExecuteAsync goes back to its previous in-memory status, which lets
                // ExecuteUpdateJobs start it again.
                if (updateJob.Update.Status == EUpdateStatus.InProgress)
                {
                    updateJob.Update.Status = previousStatus;
                }
                // The job is left in the active list, so it is selected again once it is due.
                RemoveRunningUpdateJob(updateJob.Update.Id);
            }
        }

        private async Task ExecuteUpdateJobs()
        {
            lock (lockobj)
            {
                // Iterates over a copy because Execute can call RemoveRunningUpdateJob on this
                // same thread before its first await. Monitor locks are re-entrant, so that call
                // would otherwise change the list being enumerated.
                foreach (var updateJob in _runningUpdateJobs.ToList())
                {
                    // A job still InProgress from an earlier tick is not started again, and a
                    // running entry whose update has left the active list is not run.
                    if (_sortedActiveUpdateJobs.Any(job => job.Update.Id == updateJob.Update.Id) && updateJob.Update.Status != EUpdateStatus.InProgress)
                    {
                        // Not awaited: each call runs up to its first await while the lock is
                        // held, then continues on its own, so the selected jobs run concurrently.
                        Execute(updateJob);
                    }
                }
            }
        }

        private void MergeUpdatesFromDB()
        {
            // One lock covers all six loads, so a tick's selection, which takes the same lock,
            // sees the list either before or after the whole merge.
            lock (lockobj)
            {
                MergeFirmewareUpdateFromDB();
                MergeIPv4UpdateFromDB();
                MergeSsidUpdateFromDB();
                MergeChannelUpdateFromDB();
                MergeHttpsCertificateUpdateFromDB();
                MergeTelemetrySettingUpdateFromDB();
            }
        }

        private void MergeFirmewareUpdateFromDB()
        {
            using (var scope = _rootServiceProvider.CreateScope())
            {
                // A fresh scope per load, disposed once the updates have been turned into jobs;
                // the jobs themselves keep _updateScope instead.
                var _updateBL = scope.ServiceProvider.GetService<UpdateBL>();
                var activeFirmwareUpdates = _updateBL.GetActiveFirmwareUpdates().ToList();
                activeFirmwareUpdates.ForEach(activeFirmwareUpdate => AddFirmwareUpdate(activeFirmwareUpdate));
            }
        }

        private void MergeIPv4UpdateFromDB()
        {
            using (var scope = _rootServiceProvider.CreateScope())
            {
                var _updateBL = scope.ServiceProvider.GetService<UpdateBL>();
                var activeIPAddressUpdates = _updateBL.GetActiveIPAddressUpdates().ToList();
                activeIPAddressUpdates.ForEach(activeIPAddressUpdate => AddIPAddressUpdate(activeIPAddressUpdate));
            }
        }

        private void MergeSsidUpdateFromDB()
        {
            using (var scope = _rootServiceProvider.CreateScope())
            {
                var _updateBL = scope.ServiceProvider.GetService<UpdateBL>();
                var activeSsidUpdates = _updateBL.GetActiveSsidUpdates().ToList();
                activeSsidUpdates.ForEach(activeSsidUpdate => AddSsidUpdate(activeSsidUpdate));
            }
        }

        private void MergeChannelUpdateFromDB()
        {
            using (var scope = _rootServiceProvider.CreateScope())
            {
                var _updateBL = scope.ServiceProvider.GetService<UpdateBL>();
                var activeChannelUpdates = _updateBL.GetActiveChannelUpdates().ToList();
                activeChannelUpdates.ForEach(activeChannelUpdate => AddChannelUpdate(activeChannelUpdate));
            }
        }

        private void MergeHttpsCertificateUpdateFromDB()
        {
            using (var scope = _rootServiceProvider.CreateScope())
            {
                var _updateBL = scope.ServiceProvider.GetService<UpdateBL>();
                var activeHttpsCertificateUpdates = _updateBL.GetActiveHttpsCertificateUpdates().ToList();
                activeHttpsCertificateUpdates.ForEach(activeHttpsCertificateUpdate => AddHttpsCertificateUpdate(activeHttpsCertificateUpdate));
            }
        }

        private void MergeTelemetrySettingUpdateFromDB()
        {
            using (var scope = _rootServiceProvider.CreateScope())
            {
                var _updateBL = scope.ServiceProvider.GetService<UpdateBL>();
                var activeTelemetrySettingUpdates = _updateBL.GetActiveTelemetrySettingUpdates().ToList();
                activeTelemetrySettingUpdates.ForEach(activeTelemetrySettingUpdate => AddTelemetrySettingUpdate(activeTelemetrySettingUpdate));
            }
        }

        private void SortUpdates()
        {
            // Example: jobs with Ids 7 and 4 due at the same time sort as 4 then 7, so the order
            // is the same on every tick.
            _sortedActiveUpdateJobs.Sort((item1, item2) =>
            {
                int result = item1.Update.NextAttemptExecutionDateTime_Utc.CompareTo(item2.Update.NextAttemptExecutionDateTime_Utc);
                if (result == 0)
                {
                    // The 2 updates have same NextAttemptTime, sort by Id
                    return item1.Update.Id.CompareTo(item2.Update.Id);
                }
                return result;
            });
        }

        /// <summary>
        /// Looks for a match by Id alone, whatever the job type. A new Id is wrapped in a job and
        /// appended unsorted, and the next tick puts it in order.
        /// </summary>
        private void AddFirmwareUpdate(FirmwareUpdate firmwareUpdate)
        {
            if (!_sortedActiveUpdateJobs.Any(job => job.Update.Id == firmwareUpdate.Id))
            {
                var firmwareUpdateJob = new FirmwareUpdateJob(_updateScope, firmwareUpdate);
                _sortedActiveUpdateJobs.Add(firmwareUpdateJob);
            }
            else
            {
                // Add never inserts a second job with the same Id, so at most one match exists.
                // Only the next attempt time is copied from the database; the in-memory status and
                // attempt count stay as they are.
                var existingOne = _sortedActiveUpdateJobs.SingleOrDefault(job => job.Update.Id == firmwareUpdate.Id);
                if (existingOne != null && existingOne.Update.NextAttemptExecutionDateTime_Utc != firmwareUpdate.NextAttemptExecutionDateTime_Utc)
                {
                    existingOne.Update.NextAttemptExecutionDateTime_Utc = firmwareUpdate.NextAttemptExecutionDateTime_Utc;
                }
            }
        }

        /// <summary>
        /// Applies the same merge rule as AddFirmwareUpdate, building an IPAddressUpdateJob.
        /// </summary>
        private void AddIPAddressUpdate(IPAddressUpdate ipAddressUpdate)
        {
            if (!_sortedActiveUpdateJobs.Any(job => job.Update.Id == ipAddressUpdate.Id))
            {
                var ipAddressUpdateJob = new IPAddressUpdateJob(_updateScope, ipAddressUpdate);
                _sortedActiveUpdateJobs.Add(ipAddressUpdateJob);
            }
            else
            {
                var existingOne = _sortedActiveUpdateJobs.SingleOrDefault(job => job.Update.Id == ipAddressUpdate.Id);
                if (existingOne != null && existingOne.Update.NextAttemptExecutionDateTime_Utc != ipAddressUpdate.NextAttemptExecutionDateTime_Utc)
                {
                    existingOne.Update.NextAttemptExecutionDateTime_Utc = ipAddressUpdate.NextAttemptExecutionDateTime_Utc;
                }
            }
        }

        /// <summary>
        /// Applies the same merge rule as AddFirmwareUpdate, building an SsidUpdateJob.
        /// </summary>
        private void AddSsidUpdate(SsidUpdate ssidUpdate)
        {
            if (!_sortedActiveUpdateJobs.Any(job => job.Update.Id == ssidUpdate.Id))
            {
                var ssidUpdateJob = new SsidUpdateJob(_updateScope, ssidUpdate);
                _sortedActiveUpdateJobs.Add(ssidUpdateJob);
            }
            else
            {
                var existingOne = _sortedActiveUpdateJobs.SingleOrDefault(job => job.Update.Id == ssidUpdate.Id);
                if (existingOne != null && existingOne.Update.NextAttemptExecutionDateTime_Utc != ssidUpdate.NextAttemptExecutionDateTime_Utc)
                {
                    existingOne.Update.NextAttemptExecutionDateTime_Utc = ssidUpdate.NextAttemptExecutionDateTime_Utc;
                }
            }
        }

        /// <summary>
        /// Applies the same merge rule as AddFirmwareUpdate, building a ChannelUpdateJob.
        /// </summary>
        private void AddChannelUpdate(ChannelUpdate channelUpdate)
        {
            if (!_sortedActiveUpdateJobs.Any(job => job.Update.Id == channelUpdate.Id))
            {
                var channelUpdateJob = new ChannelUpdateJob(_updateScope, channelUpdate);
                _sortedActiveUpdateJobs.Add(channelUpdateJob);
            }
            else
            {
                var existingOne = _sortedActiveUpdateJobs.SingleOrDefault(job => job.Update.Id == channelUpdate.Id);
                if (existingOne != null && existingOne.Update.NextAttemptExecutionDateTime_Utc != channelUpdate.NextAttemptExecutionDateTime_Utc)
                {
                    existingOne.Update.NextAttemptExecutionDateTime_Utc = channelUpdate.NextAttemptExecutionDateTime_Utc;
                }
            }
        }

        /// <summary>
        /// Applies the same merge rule as AddFirmwareUpdate, building an HttpsCertificateUpdateJob.
        /// </summary>
        private void AddHttpsCertificateUpdate(HttpsCertificateUpdate httpsCertificateUpdate)
        {
            if (!_sortedActiveUpdateJobs.Any(job => job.Update.Id == httpsCertificateUpdate.Id))
            {
                var httpsCertificateUpdateJob = new HttpsCertificateUpdateJob(_updateScope, httpsCertificateUpdate);
                _sortedActiveUpdateJobs.Add(httpsCertificateUpdateJob);
            }
            else
            {
                var existingOne = _sortedActiveUpdateJobs.SingleOrDefault(job => job.Update.Id == httpsCertificateUpdate.Id);
                if (existingOne != null && existingOne.Update.NextAttemptExecutionDateTime_Utc != httpsCertificateUpdate.NextAttemptExecutionDateTime_Utc)
                {
                    existingOne.Update.NextAttemptExecutionDateTime_Utc = httpsCertificateUpdate.NextAttemptExecutionDateTime_Utc;
                }
            }
        }

        /// <summary>
        /// Applies the same merge rule as AddFirmwareUpdate, building a TelemetrySettingUpdateJob.
        /// </summary>
        private void AddTelemetrySettingUpdate(TelemetrySettingUpdate telemetrySettingUpdate)
        {
            if (!_sortedActiveUpdateJobs.Any(job => job.Update.Id == telemetrySettingUpdate.Id))
            {
                var telemetrySettingUpdateJob = new TelemetrySettingUpdateJob(_updateScope, telemetrySettingUpdate);
                _sortedActiveUpdateJobs.Add(telemetrySettingUpdateJob);
            }
            else
            {
                var existingOne = _sortedActiveUpdateJobs.SingleOrDefault(job => job.Update.Id == telemetrySettingUpdate.Id);
                if (existingOne != null && existingOne.Update.NextAttemptExecutionDateTime_Utc != telemetrySettingUpdate.NextAttemptExecutionDateTime_Utc)
                {
                    existingOne.Update.NextAttemptExecutionDateTime_Utc = telemetrySettingUpdate.NextAttemptExecutionDateTime_Utc;
                }
            }
        }

        internal void RemoveUpdateJob(int updateId)
        {
            lock (lockobj)
            {
                _logger.LogDebug($"UpdateService : Remove Update Having Id : {updateId}");
                // Leaving the active list also stops UpdateUpdateStatus from persisting later
                // changes to this update. It also stops ExecuteUpdateJobs from starting the update
                // if it is still in the running list.
                _sortedActiveUpdateJobs.RemoveAll(baseUpdateJob => baseUpdateJob.Update.Id == updateId);
            }
        }

        internal void RemoveRunningUpdateJob(int updateId)
        {
            lock (lockobj)
            {
                _logger.LogDebug($"UpdateService : Remove Running Update Having Id : {updateId}");
                // Frees the product slot that PrepareUpdateJobToExecute checks.
                _runningUpdateJobs.RemoveAll(baseUpdateJob => baseUpdateJob.Update.Id == updateId);
            }
        }

        internal void RemoveCacheProductUpdateJobs(string productId)
        {
            lock (lockobj)
            {
                _logger.LogDebug($"UpdateService : Remove Update Having product id Id : " + productId);
                // Clears both lists for the product. An Execute call already under way keeps
                // running, but its later status writes are skipped because the update is no longer
                // active.
                _sortedActiveUpdateJobs.RemoveAll(baseUpdateJob => baseUpdateJob.Update.ProductId == productId);
                _runningUpdateJobs.RemoveAll(baseUpdateJob => baseUpdateJob.Update.ProductId == productId);
            }

        }

        private void UpdateUpdateStatus(Update update)
        {
            bool isActive;
            lock (lockobj)
            {
                // Only the membership check is locked; the database write happens outside the
                // lock, so ticks and other jobs are not held up by it.
                isActive = _sortedActiveUpdateJobs.Any(job => job.Update.Id == update.Id);
            }
            if (isActive)
            {
                try
                {
                    // Failures are logged and not rethrown, so Execute carries on as though the
                    // write had succeeded.
                    using (var scope = _rootServiceProvider.CreateScope())
                    {
                        var _updateBL = scope.ServiceProvider.GetService<UpdateBL>();
                        _updateBL.UpdateUpdateStatus(update);
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError("UpdateService : Cannot update the update status, error: " + ex.Message);
                }
            }
        }
        /// <summary>
        /// The lock is static, so every instance shares it. It is taken by selection, job start,
        /// merges, removals and the status check.
        /// </summary>
        private static object lockobj = new object();

        // Timer
        public static Timer _updateTimer = null;

    }
}
