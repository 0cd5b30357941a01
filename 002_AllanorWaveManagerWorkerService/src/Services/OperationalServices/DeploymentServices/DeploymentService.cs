/*
 * Keeps an in-memory cache of the group assignments being deployed in line with the database, and
 * turns assignments whose scheduled time has come into firmware and configuration-template update
 * records. Three repeating timers drive the work: every 10 s due Waiting assignments are
 * reconciled, every 5 s changes queued in the cache are written back, and every 30 s the cache is
 * reloaded from the database. Inter-service signals, a client reconnect and
 * HandleDeploymentChanges also trigger that reload. Reconciliation diffs each assignment against
 * its group's desired firmware version and customized configuration hash, reuses or supersedes
 * pending updates, and moves the assignment to InProgress, UpToDate or Error.
 * HandleUpdateTermination and HandleProductConfigurationChanges then settle or mark Drifted from
 * reported outcomes, and Initialize must run before Start because every database access goes
 * through the business-logic service it resolves.
 */
using Allanor.WaveManager.Communication.Data.InterServiceSignals;
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Models.Updates;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.Tools;
using Allanor.WaveManager.WorkerService.Services.BusinessLogicServices;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Text.Json;
using System.Threading;

namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.DeploymentServices
{
    /// <summary>
    /// All mutable deployment state sits in _cache and the three timers; callers outside the class
    /// reach it only through the public Handle methods and the lifecycle calls.
    /// </summary>
    public class DeploymentService : IDeploymentService, IOperationalService, IInterServiceSignalListener
    {
        private readonly IServiceProvider _rootServiceProvider;
        private readonly IInterServiceSignalClient _interServiceSignalClient;
        private readonly ILogger<DeploymentService> _logger;
        /// <summary>
        /// Null until Initialize resolves it; every use dereferences it with the null-forgiving
        /// operator, so a call that arrives earlier throws and, because each caller catches it, is
        /// only logged.
        /// </summary>
        private DeploymentBL? _deploymentBL;
        /// <summary>
        /// Shared by the timer handlers, the signal handlers and the public Handle methods; code
        /// here never mutates cached objects in place but passes modified clones back to it.
        /// </summary>
        private readonly DeploymentCache _cache = new();
        /// <summary>
        /// Each timer field is null while the service is stopped, which is what lets
        /// InitializeTimers tell whether it still has to create it.
        /// </summary>
        private System.Timers.Timer? _deploymentCheckTimer;
        private System.Timers.Timer? _deploymentSavingTimer;
        private System.Timers.Timer? _deploymentReaderTimer;
        /// <summary>
        /// Re-entrancy flag for ReconcileScheduledAssignments: 0 means idle, 1 means a pass is
        /// running; it is only touched through Interlocked.
        /// </summary>
        private int _isReconciling;

        /// <summary>
        /// Reconciliation period; a scheduled time that falls between ticks is acted on up to this
        /// many milliseconds late.
        /// </summary>
        private const int DEPLOYMENT_CHECK_INTERVAL_MS = 10_000;
        /// <summary>
        /// Period at which queued assignment changes are drained and written to the database.
        /// </summary>
        private const int DEPLOYMENT_SAVING_INTERVAL_MS = 5_000;
        /// <summary>
        /// Period of the full reload from the database, which also picks up changes made outside
        /// this service.
        /// </summary>
        private const int DEPLOYMENT_READER_INTERVAL_MS = 30_000;

        public int InitializationOrder => 10;
        public string Name => nameof(DeploymentService);

        public DeploymentService(IServiceProvider serviceProvider, ILogger<DeploymentService> logger, IInterServiceSignalClient interServiceSignalClient)
        {
            _rootServiceProvider = serviceProvider;
            _logger = logger;
            _interServiceSignalClient = interServiceSignalClient;
            // The handler is wired here rather than in Initialize, so a reconnect before
            // Initialize reaches MergeDeploymentsFromDB with no business-logic service and is only
            // logged as an error.
            _interServiceSignalClient.InterServiceSignalClientReConnected += OnInterServiceSignalClientReConnected;
        }

        public void Initialize()
        {
            _logger.LogDebug("DeploymentService is initialized.");
            // Resolved from the root provider at initialization rather than injected, and reused
            // by every later database call in this class.
            _deploymentBL = _rootServiceProvider.GetRequiredService<DeploymentBL>();
            // Clearing first means a repeated Initialize starts from exactly what the database
            // returns instead of mixing in earlier entries.
            _cache.Clear();
            MergeDeploymentsFromDB();
            RegisterInterServiceSignalHandlers();
        }

        /// <summary>
        /// Only starts the timers; the cache is already filled by Initialize, so the first
        /// reconcile tick works on loaded data.
        /// </summary>
        public void Start()
        {
            _logger.LogDebug("DeploymentService is started.");
            InitializeTimers();
        }

        /// <summary>
        /// Disposes the timers so a later Start can create fresh ones; the cache and signal
        /// registration are left as they are.
        /// </summary>
        public void Stop()
        {
            _logger.LogDebug("DeploymentService is stopped.");
            DisposeTimers();
        }

        private void InitializeTimers()
        {
            _logger.LogDebug("DeploymentService InitializeTimers");
            // The null checks make a second Start without a Stop harmless: existing timers are
            // kept and no duplicate Elapsed handlers are attached.
            if (_deploymentCheckTimer == null)
            {
                _deploymentCheckTimer = new System.Timers.Timer(DEPLOYMENT_CHECK_INTERVAL_MS);
                _deploymentCheckTimer.Elapsed += OnDeploymentCheckTimerTriggered;
                // AutoReset keeps the timer firing every interval; Elapsed runs on thread-pool
                // threads, so a slow handler can overlap the next tick.
                _deploymentCheckTimer.AutoReset = true;
                _deploymentCheckTimer.Enabled = true;
            }

            if (_deploymentSavingTimer == null)
            {
                _deploymentSavingTimer = new System.Timers.Timer(DEPLOYMENT_SAVING_INTERVAL_MS);
                _deploymentSavingTimer.Elapsed += OnDeploymentSavingTimerTriggered;
                _deploymentSavingTimer.AutoReset = true;
                _deploymentSavingTimer.Enabled = true;
            }

            if (_deploymentReaderTimer == null)
            {
                _deploymentReaderTimer = new System.Timers.Timer(DEPLOYMENT_READER_INTERVAL_MS);
                _deploymentReaderTimer.Elapsed += OnDeploymentReaderTimerTriggered;
                _deploymentReaderTimer.AutoReset = true;
                _deploymentReaderTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Stop and Dispose prevent further ticks, but a handler already running on a pool thread
        /// may still finish after this returns; nulling the fields lets InitializeTimers recreate
        /// them.
        /// </summary>
        private void DisposeTimers()
        {
            _logger.LogDebug("DeploymentService DisposeTimers");
            if (_deploymentCheckTimer != null)
            {
                _deploymentCheckTimer.Stop();
                _deploymentCheckTimer.Dispose();
                _deploymentCheckTimer = null;
            }
            if (_deploymentSavingTimer != null)
            {
                _deploymentSavingTimer.Stop();
                _deploymentSavingTimer.Dispose();
                _deploymentSavingTimer = null;
            }
            if (_deploymentReaderTimer != null)
            {
                _deploymentReaderTimer.Stop();
                _deploymentReaderTimer.Dispose();
                _deploymentReaderTimer = null;
            }
        }

        /// <summary>
        /// Fires every 10 s; overlapping ticks are rejected inside ReconcileScheduledAssignments by
        /// the _isReconciling flag, not here.
        /// </summary>
        private void OnDeploymentCheckTimerTriggered(object? source, System.Timers.ElapsedEventArgs e)
        {
            _logger.LogDebug("OnDeploymentCheckTimerTriggered.");
            ReconcileScheduledAssignments();
        }

        /// <summary>
        /// Fires every 30 s and replaces the cache with the current database view of deploying
        /// assignments.
        /// </summary>
        private void OnDeploymentReaderTimerTriggered(object? source, System.Timers.ElapsedEventArgs e)
        {
            _logger.LogDebug("OnDeploymentReaderTimerTriggered.");
            MergeDeploymentsFromDB();
        }

        /// <summary>
        /// Fires every 5 s and writes back whatever assignment changes the cache has queued.
        /// </summary>
        private void OnDeploymentSavingTimerTriggered(object? source, System.Timers.ElapsedEventArgs e)
        {
            _logger.LogDebug("OnDeploymentSavingTimerTriggered.");
            SavePendingGroupAssignments();
        }

        /// <summary>
        /// Entry point for callers that know deployments changed; it does no incremental work and
        /// simply reloads everything from the database.
        /// </summary>
        public void HandleDeploymentChanges()
        {
            MergeDeploymentsFromDB();
        }

        /// <summary>
        /// Called when a Product's effective configuration changes.
        /// Resolves the cached GroupAssignment, compares the group's desired configuration hash and
        /// firmware version with the applied ones, and marks the assignment as Drifted if there is a mismatch.
        /// No-op if no assignment is found for the product or if the assignment is not in the Deployed state.
        /// </summary>
        /// <param name="productId">The product identifier whose configuration changed.</param>
        public void HandleProductConfigurationChanges(string productId, string? productFirmwareVersion, string? productConfigurationTemplateHash)
        {
            try
            {
                GroupAssignment? assignment = _cache.Get(productId);
                if (assignment == null)
                {
                    _logger.LogDebug("HandleProductConfigurationChanges — no assignment found for Product {ProductId}.", productId);
                    return;
                }

                // Drift is only looked for on assignments currently UpToDate; Waiting, InProgress,
                // Error or already Drifted entries are left to their own flow.
                if (assignment.DeploymentState != EDeploymentState.UpToDate)
                {
                    _logger.LogDebug("Assignment {Id} / Product {ProductId} — state is {State}, skipping drift check.",
                        assignment.Id, productId, assignment.DeploymentState);
                    return;
                }

                // Works on a clone so the cached object is not changed until the new state is
                // handed back through ApplyAndQueueSave.
                GroupAssignment updated = assignment.ShallowClone();
                Group? group = updated.Group;

                // Here the desired hash is the group template's own Hash, without the
                // customization data used by reconciliation, and whitespace-only values count as
                // not set.
                string? desiredConfigHash = NormalizeOrNull(group?.ReferenceConfigurationTemplate?.Hash);
                string? appliedConfigHash = NormalizeOrNull(productConfigurationTemplateHash);

                string? desiredFirmwareVersion = NormalizeOrNull(group?.Firmware?.Version);
                string? appliedFirmwareVersion = NormalizeOrNull(productFirmwareVersion);

                // A side counts as mismatched only when the group defines a target: desired "A"
                // against applied "B" or null is drift, while a null desired value never is,
                // whatever the product reports.
                bool configMismatch = !string.IsNullOrWhiteSpace(desiredConfigHash)
                    && !string.Equals(desiredConfigHash, appliedConfigHash, StringComparison.Ordinal);

                bool firmwareMismatch = !string.IsNullOrWhiteSpace(desiredFirmwareVersion)
                    && !string.Equals(desiredFirmwareVersion, appliedFirmwareVersion, StringComparison.Ordinal);

                // No drift on either side leaves the assignment untouched and queues nothing for
                // saving.
                if (!configMismatch && !firmwareMismatch)
                {
                    _logger.LogDebug("Assignment {Id} / Product {ProductId} — no drift (config and firmware in sync or not defined at group level).",
                        updated.Id, productId);
                    return;
                }

                _logger.LogInformation(
                    "Assignment {Id} / Product {ProductId} — drift detected (config: {ActualHash} vs {ExpectedHash}, firmware: {ActualFirmware} vs {ExpectedFirmware}), marking Drifted.",
                    updated.Id, productId, appliedConfigHash, desiredConfigHash, appliedFirmwareVersion, desiredFirmwareVersion);

                // Only the state changes; the applied values are written to the log, not to the
                // assignment.
                updated.DeploymentState = EDeploymentState.Drifted;
                _cache.ApplyAndQueueSave(updated);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Unexpected error during HandleProductConfigurationChanges for Product {ProductId}.", productId);
            }
        }

        /// <summary>Normalizes a value by mapping whitespace-only strings to null.</summary>
        private static string? NormalizeOrNull(string? value)
        {
            return string.IsNullOrWhiteSpace(value) ? null : value;
        }

        /// <summary>
        /// Settles an assignment after its update run ends: failure marks Error, success records
        /// what was deployed and, if nothing is left to do, marks UpToDate; unknown assignment ids
        /// are ignored silently.
        /// </summary>
        public void HandleUpdateTermination(DeploymentUpdateTerminationData request)
        {
            try
            {
                GroupAssignment? assignment = _cache.Get(request.GroupAssignmentId);
                if (assignment == null) return;

                // Waiting or Pending means the assignment was rescheduled after this run began, so
                // the result is dropped instead of overwriting the new schedule.
                if (assignment.DeploymentState == EDeploymentState.Waiting || assignment.DeploymentState == EDeploymentState.Pending)
                {
                    _logger.LogInformation("Assignment {Id} — rescheduled during execution, skipping.", request.GroupAssignmentId);
                    return;
                }

                GroupAssignment updated = assignment.ShallowClone();

                // Any failure marks the whole assignment Error, whichever of its updates failed.
                if (!request.IsSuccess)
                {
                    _logger.LogWarning("Assignment {Id} — update failed, marking Error.", request.GroupAssignmentId);
                    updated.DeploymentState = EDeploymentState.Error;
                    updated.LastDeploymentError = "One or more updates failed — check update details";
                    _cache.ApplyAndQueueSave(updated);
                    return;
                }

                // Only reported values overwrite the recorded ones; a null means that part was not
                // deployed in this run, so the previous record is kept.
                if (request.DeployedFirmwareVersion != null)
                    updated.LastDeployedFirmwareVersion = request.DeployedFirmwareVersion;

                if (request.DeployedCustomizedConfigurationHash != null)
                    updated.LastDeployedCustomizedConfigurationHash = request.DeployedCustomizedConfigurationHash;

                string? desiredFirmwareVersion = updated.Group.Firmware?.Version;

                // Same formula as in ReconcileScheduledAssignments: template hash plus the JSON of
                // the template's customizable data and of the assignment's customization data; the
                // two must stay identical or a finished deployment would never diff as empty.
                string? desiredConfigHash = updated.Group.ReferenceConfigurationTemplate != null
                    ? HashTools.ComputeCustomizedTemplateHash(
                        updated.Group.ReferenceConfigurationTemplate.Hash,
                        JsonSerializer.Serialize(updated.Group.ReferenceConfigurationTemplate.CustomizableData),
                        JsonSerializer.Serialize(updated.CustomizationData))
                    : null;

                // The diff compares the just-recorded deployed values with the desired ones, so it
                // is empty only when both firmware and configuration now match.
                DeploymentDiff diff = DeploymentDiffEngine.ComputeDeploymentDiff(updated, desiredFirmwareVersion, desiredConfigHash);

                // A non-empty diff leaves the state as it was, but the recorded deployed values
                // are still saved below.
                if (diff.IsEmpty)
                {
                    updated.DeploymentState = EDeploymentState.UpToDate;
                    updated.LastDeploymentError = null;
                }

                // Saved on both branches so the recorded firmware version and configuration hash
                // are written even when the assignment stays unfinished.
                _cache.ApplyAndQueueSave(updated);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Unexpected error finalizing update for Assignment {Id}.", request.GroupAssignmentId);
            }
        }

        public void HandleDeploymentUpdatedInterServiceSignal(string signalPayload, string associatedClientId)
        {
            // A payload that fails to deserialize is ignored; any valid signal triggers a full
            // reload rather than a targeted update.
            var (success, _, signal) = signalPayload.TryDeserialize<DeploymentUpdatedInterServiceSignal>();
            if (!success) return;

            _logger.LogDebug("DeploymentUpdatedInterServiceSignal received");
            MergeDeploymentsFromDB();
        }

        /// <summary>
        /// After a reconnect the cache is refreshed from the database instead of relying on signals
        /// alone.
        /// </summary>
        private void OnInterServiceSignalClientReConnected(object? sender, EventArgs e)
        {
            _logger.LogDebug("Signal client reconnected — triggering full reconciliation.");
            MergeDeploymentsFromDB();
        }

        public void RegisterInterServiceSignalHandlers()
        {
            // Called from Initialize; each call registers the handler with the signal client
            // again.
            _interServiceSignalClient.RegisterSignalHandler<DeploymentUpdatedInterServiceSignal>(HandleDeploymentUpdatedInterServiceSignal);
        }

        private void SavePendingGroupAssignments()
        {
            // Drained entries stay pending until the write confirms them. If the write throws,
            // the cache is reloaded from the database, the pending entries keep their unsaved
            // changes and the next tick writes them again.
            List<GroupAssignment> toSave = _cache.DrainPendingSaves();
            // An empty queue makes no database call at all.
            if (toSave.Count == 0) return;
            try
            {
                // One batch write for all drained entries; only once it returns are the entries
                // confirmed one by one in the cache.
                _deploymentBL!.UpdateGroupAssignments(toSave);
                foreach (GroupAssignment saved in toSave)
                    _cache.ApplyPersisted(saved);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to save pending group assignment statuses.");
                MergeDeploymentsFromDB();
            }
        }

        /// <summary>
        /// All failures, including the fetch itself, are caught and logged; if the fetch throws,
        /// ReloadFrom is never called and the cache keeps its previous contents.
        /// </summary>
        private void MergeDeploymentsFromDB()
        {
            try
            {
                // Loads only the assignments the business-logic layer returns as deploying, and
                // the cache is rebuilt from that list.
                List<GroupAssignment> dbAssignments = _deploymentBL!.GetAllDeployingGroupAssignments();
                _cache.ReloadFrom(dbAssignments);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error during MergeDeploymentsFromDB.");
            }
        }

        /// <summary>
        /// One reconciliation pass: select due Waiting assignments, diff each against its group's
        /// targets, build update records and state changes in batch lists, write them in a single
        /// call, then confirm the cache.
        /// </summary>
        private void ReconcileScheduledAssignments()
        {
            // CompareExchange writes 1 only when the flag is 0 and returns the old value, so a
            // non-zero result means another pass holds it and this tick is dropped, not queued.
            if (Interlocked.CompareExchange(ref _isReconciling, 1, 0) != 0)
            {
                _logger.LogDebug("Reconciliation already in progress — skipping tick.");
                return;
            }

            try
            {
                // Snapshot due assignments — clones since we are about to mutate state.
                var dueAssignments = _cache.Values()
                    .Where(ga => !string.IsNullOrWhiteSpace(ga.ProductId)
                                  && ga.DeploymentState == EDeploymentState.Waiting
                                  && (ga.ScheduledDeploymentDateTime_Utc is not { } ts || ts <= DateTime.UtcNow))
                    .Select(ga => ga.ShallowClone())
                    .ToList();

                // With nothing due, the pass ends without any database call.
                if (dueAssignments.Count == 0)
                {
                    _logger.LogDebug("No due assignments found.");
                    return;
                }

                // Pending updates are read once per pass and shared by every assignment in it; the
                // create helpers add to and remove from these lists so later assignments in the
                // same pass see the changes.
                var pendingFirmwareUpdates = _deploymentBL!.GetPendingDeploymentUpdates<FirmwareUpdate>();
                var pendingTemplateUpdates = _deploymentBL.GetPendingDeploymentUpdates<ConfigurationTemplateUpdate>();

                List<GroupAssignment> updatedAssignments = new();
                List<FirmwareUpdate> newFirmwareUpdates = new();
                List<ConfigurationTemplateUpdate> newConfigUpdates = new();
                List<Update> cancelledUpdates = new();

                // Each iteration fills the four batch lists and also hands changed clones to the
                // cache; nothing reaches the database until UpdateDeploymentEntities below.
                foreach (GroupAssignment scheduledProductAssignmentSnapshot in dueAssignments)
                {
                    // A null firmware version or template means that part has no target; the
                    // desired hash formula matches the one in HandleUpdateTermination.
                    string? desiredFirmwareVersion = scheduledProductAssignmentSnapshot.Group.Firmware?.Version;
                    string? desiredConfigHash = scheduledProductAssignmentSnapshot.Group.ReferenceConfigurationTemplate != null
                        ? HashTools.ComputeCustomizedTemplateHash(
                            scheduledProductAssignmentSnapshot.Group.ReferenceConfigurationTemplate.Hash,
                            JsonSerializer.Serialize(scheduledProductAssignmentSnapshot.Group.ReferenceConfigurationTemplate.CustomizableData),
                            JsonSerializer.Serialize(scheduledProductAssignmentSnapshot.CustomizationData))
                        : null;

                    ReconcileProduct(
                        scheduledProductAssignmentSnapshot,
                        desiredFirmwareVersion,
                        desiredConfigHash,
                        pendingFirmwareUpdates,
                        pendingTemplateUpdates,
                        updatedAssignments,
                        newFirmwareUpdates,
                        newConfigUpdates,
                        cancelledUpdates);
                }

                // A pass that produced no assignment changes and no new updates makes no write and
                // ends by reloading the cache from the database instead.
                if (!updatedAssignments.Any() && !newFirmwareUpdates.Any() && !newConfigUpdates.Any())
                {
                    _logger.LogError("Failed to persist deployment entities — reloading cache from DB.");
                    MergeDeploymentsFromDB();
                    return;
                }

                // Persist transitional state — the worker will advance to Deployed/Drifted/Error.
                bool success = _deploymentBL!.UpdateDeploymentEntities(
                    updatedAssignments,
                    newFirmwareUpdates,
                    newConfigUpdates,
                    cancelledUpdates);

                // On a failed write the cache is reloaded so it matches what the database holds
                // rather than the states just set on the clones.
                if (!success)
                {
                    _logger.LogError("Failed to persist deployment entities — reloading cache from DB.");
                    MergeDeploymentsFromDB();
                    return;
                }

                // Reconcile in-memory state with what was actually persisted.
                // Only updates the cache if remote state hasn't diverged during the DB call.
                foreach (GroupAssignment snapshot in updatedAssignments)
                    _cache.ConfirmSavedIfUnchanged(snapshot);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Unexpected error during reconciliation.");
            }
            finally
            {
                // Runs on every exit path, including the early returns and caught exceptions, so
                // the next tick can start a new pass.
                Interlocked.Exchange(ref _isReconciling, 0);
            }
        }

        /// <summary>
        /// Decides one assignment's outcome: an empty diff marks it UpToDate with no update
        /// records, otherwise ScheduleDeploymentUpdates builds the records and sets the state.
        /// </summary>
        private void ReconcileProduct(
            GroupAssignment scheduledProductAssignmentSnapshot,
            string? desiredFirmwareVersion,
            string? desiredConfigHash,
            List<FirmwareUpdate> pendingFirmwareUpdates,
            List<ConfigurationTemplateUpdate> pendingTemplateUpdates,
            List<GroupAssignment> updatedAssignments,
            List<FirmwareUpdate> newFirmwareUpdates,
            List<ConfigurationTemplateUpdate> newConfigUpdates,
            List<Update> cancelledUpdates)
        {
            DeploymentDiff deploymentDiff = DeploymentDiffEngine.ComputeDeploymentDiff(
                scheduledProductAssignmentSnapshot,
                desiredFirmwareVersion,
                desiredConfigHash);

            // Empty means the group's targets already match what the assignment records as
            // deployed.
            if (deploymentDiff.IsEmpty)
            {
                // The due assignments passed in are all Waiting, so on this path the check always
                // passes and the assignment is moved straight to UpToDate.
                if (scheduledProductAssignmentSnapshot.DeploymentState != EDeploymentState.UpToDate)
                {
                    scheduledProductAssignmentSnapshot.DeploymentState = EDeploymentState.UpToDate;
                    scheduledProductAssignmentSnapshot.LastDeploymentError = null;
                    updatedAssignments.Add(scheduledProductAssignmentSnapshot);
                    _cache.ApplyAndQueueSave(scheduledProductAssignmentSnapshot);
                }
                return;
            }

            ScheduleDeploymentUpdates(
                scheduledProductAssignmentSnapshot,
                desiredFirmwareVersion,
                desiredConfigHash,
                deploymentDiff,
                pendingFirmwareUpdates,
                pendingTemplateUpdates,
                updatedAssignments,
                newFirmwareUpdates,
                newConfigUpdates,
                cancelledUpdates);
        }

        /// <summary>
        /// Builds firmware first and configuration second, so the configuration update can depend
        /// on the firmware update, then sets the assignment to InProgress or, on firmware failure,
        /// to Error.
        /// </summary>
        private void ScheduleDeploymentUpdates(
            GroupAssignment scheduledProductAssignmentSnapshot,
            string? desiredFirmwareVersion,
            string? desiredConfigHash,
            DeploymentDiff deploymentDiff,
            List<FirmwareUpdate> pendingFirmwareUpdates,
            List<ConfigurationTemplateUpdate> pendingTemplateUpdates,
            List<GroupAssignment> updatedAssignments,
            List<FirmwareUpdate> newFirmwareUpdates,
            List<ConfigurationTemplateUpdate> newConfigUpdates,
            List<Update> cancelledUpdates)
        {
            // An unscheduled assignment (null time) gets its updates scheduled for now; a
            // scheduled one keeps its own time.
            DateTime scheduledAt_Utc = scheduledProductAssignmentSnapshot.ScheduledDeploymentDateTime_Utc ?? DateTime.UtcNow;
            FirmwareUpdate? firmwareUpdate = null;

            // A firmware update is only sought when the diff asks for one; otherwise
            // firmwareUpdate stays null and the configuration update gets no dependency.
            if (deploymentDiff.NeedsFirmwareUpdate)
            {
                firmwareUpdate = GetOrCreateFirmwareUpdate(
                    scheduledProductAssignmentSnapshot,
                    desiredFirmwareVersion,
                    pendingFirmwareUpdates,
                    newFirmwareUpdates,
                    cancelledUpdates,
                    scheduledAt_Utc);

                // Without its firmware update the assignment is marked Error and no configuration
                // update is built, so configuration is never applied ahead of a missing firmware
                // step.
                if (firmwareUpdate == null)
                {
                    _logger.LogWarning(
                        $"Product {scheduledProductAssignmentSnapshot.ProductId} / Group {scheduledProductAssignmentSnapshot.GroupId} — firmware update could not be created, skipping config update and marking as Error.");
                    scheduledProductAssignmentSnapshot.DeploymentState = EDeploymentState.Error;
                    scheduledProductAssignmentSnapshot.LastDeploymentError = "Failed to create firmware update — check group firmware configuration";
                    updatedAssignments.Add(scheduledProductAssignmentSnapshot);
                    _cache.ApplyAndQueueSave(scheduledProductAssignmentSnapshot);
                    return;
                }
            }

            // A failure inside GetOrCreateTemplateConfigUpdate is only logged; the assignment
            // still goes on to InProgress below.
            if (deploymentDiff.NeedsTemplateConfigUpdate)
            {
                GetOrCreateTemplateConfigUpdate(
                    scheduledProductAssignmentSnapshot,
                    desiredConfigHash,
                    pendingTemplateUpdates,
                    firmwareUpdate,
                    newConfigUpdates,
                    cancelledUpdates,
                    scheduledAt_Utc);
            }

            // Clearing the scheduled time and stamping the attempt time marks this schedule as
            // consumed; the assignment is then no longer Waiting, so later ticks skip it.
            scheduledProductAssignmentSnapshot.DeploymentState = EDeploymentState.InProgress;
            scheduledProductAssignmentSnapshot.ScheduledDeploymentDateTime_Utc = null;
            scheduledProductAssignmentSnapshot.LastDeploymentAttemptDateTime_Utc = DateTime.UtcNow;
            scheduledProductAssignmentSnapshot.LastDeploymentError = null;
            updatedAssignments.Add(scheduledProductAssignmentSnapshot);
            _cache.ApplyAndQueueSave(scheduledProductAssignmentSnapshot);
        }

        /// <summary>
        /// Returns a pending firmware update to reuse, a new one, or null when the group lacks
        /// firmware, an object key or a version, or when anything throws; null makes the caller
        /// mark the assignment Error.
        /// </summary>
        private FirmwareUpdate? GetOrCreateFirmwareUpdate(
            GroupAssignment scheduledProductAssignmentSnapshot,
            string? desiredFirmwareVersion,
            List<FirmwareUpdate> pendingFirmwareUpdates,
            List<FirmwareUpdate> newFirmwareUpdates,
            List<Update> cancelledUpdates,
            DateTime scheduledAt_Utc)
        {
            try
            {
                // Missing group or firmware is handled as a normal null result rather than an
                // exception.
                if (scheduledProductAssignmentSnapshot.Group?.Firmware == null)
                {
                    _logger.LogWarning($"Product {scheduledProductAssignmentSnapshot.ProductId} / Group {scheduledProductAssignmentSnapshot.GroupId} — no firmware attached, skipping FirmwareUpdate creation.");
                    return null;
                }

                int firmwareId = scheduledProductAssignmentSnapshot.Group.Firmware.Id;
                string? objectKey = scheduledProductAssignmentSnapshot.Group.Firmware.ObjectKey;
                // Whitespace-only object keys count as missing.
                if (string.IsNullOrWhiteSpace(objectKey))
                {
                    _logger.LogWarning($"Product {scheduledProductAssignmentSnapshot.ProductId} / Group {scheduledProductAssignmentSnapshot.GroupId} — firmware {scheduledProductAssignmentSnapshot.Group.Firmware.Id} has no ObjectKey, skipping FirmwareUpdate creation.");
                    return null;
                }
                // Whitespace-only versions count as missing too, so the firmware update is never
                // built without a target version.
                if (string.IsNullOrWhiteSpace(desiredFirmwareVersion))
                {
                    _logger.LogWarning($"Product {scheduledProductAssignmentSnapshot.ProductId} / Group {scheduledProductAssignmentSnapshot.GroupId} — desired firmware version is null, skipping FirmwareUpdate creation.");
                    return null;
                }

                // Pending updates are matched to the assignment by GroupAssignmentId, and only the
                // first match is considered.
                FirmwareUpdate? existingFirmwarePending = pendingFirmwareUpdates
                    .FirstOrDefault(u => u.GroupAssignmentId == scheduledProductAssignmentSnapshot.Id);

                if (existingFirmwarePending != null)
                {
                    // Reused only when both object key and target version equal the new targets;
                    // for example pending "2.1" with desired "2.1" is returned as is, while
                    // desired "2.2" falls through to replacement.
                    if (existingFirmwarePending.Data.ObjectKey == objectKey
                        && existingFirmwarePending.Data.TargetFirmwareVersion == desiredFirmwareVersion)
                    {
                        _logger.LogDebug($"FirmwareUpdate already pending for Product {scheduledProductAssignmentSnapshot.ProductId} with matching target — reusing.");
                        return existingFirmwarePending;
                    }

                    // The stale update is cancelled in memory, added to the cancel batch, and
                    // removed from the shared pending list so no later lookup in this pass finds
                    // it again.
                    _logger.LogDebug($"FirmwareUpdate pending for Product {scheduledProductAssignmentSnapshot.ProductId} has stale target — cancelling and replacing.");
                    existingFirmwarePending.Status = EUpdateStatus.Cancelled;
                    existingFirmwarePending.StatusDetails = "Superseded — target firmware changed";
                    cancelledUpdates.Add(existingFirmwarePending);
                    pendingFirmwareUpdates.Remove(existingFirmwarePending);
                }

                // Starts as Scheduled, with predicted and next-attempt times both set to the
                // assignment's scheduled time or now.
                FirmwareUpdate newFirmwareUpdate = new()
                {
                    ProductId = scheduledProductAssignmentSnapshot.ProductId,
                    GroupAssignmentId = scheduledProductAssignmentSnapshot.Id,
                    UpdateType = EUpdateType.FirmwareUpdate,
                    Status = EUpdateStatus.Scheduled,
                    PredictedDateTime_Utc = scheduledAt_Utc,
                    NextAttemptExecutionDateTime_Utc = scheduledAt_Utc,
                    Data = new FirmwareUpdateData
                    {
                        FirmwareId = firmwareId,
                        ObjectKey = objectKey,
                        TargetFirmwareVersion = desiredFirmwareVersion
                    },
                    UserName = "SYSTEM"
                };

                // Added to the write batch and to the shared pending list, so a later lookup in
                // the same pass reuses it instead of creating another.
                newFirmwareUpdates.Add(newFirmwareUpdate);
                pendingFirmwareUpdates.Add(newFirmwareUpdate);

                return newFirmwareUpdate;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Unexpected error creating FirmwareUpdate for Product {scheduledProductAssignmentSnapshot.ProductId} / Group {scheduledProductAssignmentSnapshot.GroupId} — skipping.");
                return null;
            }
        }

        /// <summary>
        /// Same reuse-or-replace pattern as GetOrCreateFirmwareUpdate, but failures return nothing
        /// to the caller and are only logged.
        /// </summary>
        private void GetOrCreateTemplateConfigUpdate(
            GroupAssignment scheduledProductAssignmentSnapshot,
            string? desiredConfigHash,
            List<ConfigurationTemplateUpdate> pendingTemplateUpdates,
            FirmwareUpdate? firmwareUpdate,
            List<ConfigurationTemplateUpdate> newConfigUpdates,
            List<Update> cancelledUpdates,
            DateTime scheduledAt_Utc)
        {
            try
            {
                // Checks the template id, not the template object; the desired hash check below
                // covers a group with no loaded template.
                if (scheduledProductAssignmentSnapshot.Group?.ReferenceConfigurationTemplateId == null)
                {
                    _logger.LogWarning($"Product {scheduledProductAssignmentSnapshot.ProductId} / Group {scheduledProductAssignmentSnapshot.GroupId} — no template attached, skipping ConfigUpdate creation.");
                    return;
                }

                if (string.IsNullOrWhiteSpace(desiredConfigHash))
                {
                    _logger.LogWarning($"Product {scheduledProductAssignmentSnapshot.ProductId} / Group {scheduledProductAssignmentSnapshot.GroupId} — desired config hash is null, skipping ConfigUpdate creation.");
                    return;
                }

                // Safe to read after the null check above; the id is stored in the update data and
                // compared when deciding reuse.
                int referenceConfigId = scheduledProductAssignmentSnapshot.Group.ReferenceConfigurationTemplateId.Value;

                // Matched to the assignment by GroupAssignmentId, first match only, as in the
                // firmware path.
                ConfigurationTemplateUpdate? existingConfigPending = pendingTemplateUpdates
                    .FirstOrDefault(u => u.GroupAssignmentId == scheduledProductAssignmentSnapshot.Id);

                if (existingConfigPending != null)
                {
                    // Reused only when both the reference configuration id and the target hash
                    // match; a change in either cancels the pending update and builds a new one.
                    if (existingConfigPending.Data.ReferenceConfigurationId == referenceConfigId
                        && existingConfigPending.Data.TargetConfigurationTemplateHash == desiredConfigHash)
                    {
                        _logger.LogDebug($"ReferenceConfigurationTemplateUpdate already pending for Product {scheduledProductAssignmentSnapshot.ProductId} with matching target hash — reusing.");
                        return;
                    }

                    _logger.LogDebug($"ConfigUpdate pending for Product {scheduledProductAssignmentSnapshot.ProductId} has stale target — cancelling and replacing.");
                    existingConfigPending.Status = EUpdateStatus.Cancelled;
                    existingConfigPending.StatusDetails = "Superseded — target configuration changed";
                    cancelledUpdates.Add(existingConfigPending);
                    pendingTemplateUpdates.Remove(existingConfigPending);
                }

                // The dependency on the firmware update is set through the RequiredUpdate object
                // reference with RequiredUpdateId left null, so a firmware update created in this
                // same pass and not yet written can still be referenced; a null firmwareUpdate
                // means no dependency.
                ConfigurationTemplateUpdate newConfigUpdate = new()
                {
                    ProductId = scheduledProductAssignmentSnapshot.ProductId,
                    GroupAssignmentId = scheduledProductAssignmentSnapshot.Id,
                    UpdateType = EUpdateType.ConfigurationTemplateUpdate,
                    Status = EUpdateStatus.Scheduled,
                    PredictedDateTime_Utc = scheduledAt_Utc,
                    NextAttemptExecutionDateTime_Utc = scheduledAt_Utc,
                    RequiredUpdate = firmwareUpdate,
                    RequiredUpdateId = null,
                    Data = new ConfigurationTemplateUpdateData
                    {
                        ReferenceConfigurationId = referenceConfigId,
                        CustomizationData = scheduledProductAssignmentSnapshot.CustomizationData,
                        TargetConfigurationTemplateHash = desiredConfigHash
                    },
                    UserName = "SYSTEM"
                };

                // As with firmware, the new update joins both the write batch and the shared
                // pending list for the rest of the pass.
                newConfigUpdates.Add(newConfigUpdate);
                pendingTemplateUpdates.Add(newConfigUpdate);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Unexpected error creating ConfigUpdate for Product {scheduledProductAssignmentSnapshot.ProductId} / Group {scheduledProductAssignmentSnapshot.GroupId} — skipping.");
            }
        }
    }
}
