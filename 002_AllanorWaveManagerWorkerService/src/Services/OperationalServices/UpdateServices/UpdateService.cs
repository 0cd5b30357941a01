/*
 * Pushes stored pending updates to products over MQTT and settles them from the products' replies
 * or from a timeout. Initialize resolves the collaborators from the root provider and registers
 * the reply handler and the inter-service signal handler, so it must run before Start. After that,
 * a pass runs on each timer tick, after each settled reply, on each update-changed signal and on
 * each automatic change. Passes share the dictionary of awaited requests, a one-slot semaphore
 * that keeps passes from running at the same time, and an incrementing request Id. A reply or the
 * expiry pass removes a request from the dictionary, stores its updates' new statuses and tells
 * the deployment service when a grouped update ends.
 */
using Allanor.WaveManager.Communication.Data.InterServiceSignals;
using Allanor.WaveManager.Communication.Services.ClientManagerServices;
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Models.HighVolumeDataCollectionOptions;
using Allanor.WaveManager.MqttData.Topics;
using Allanor.WaveManager.MqttData.Updates;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.WorkerService.Services.BusinessLogicServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.CollectServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.DeploymentServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.LicenseServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.MqttServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.UpdateServices.RequestDataGenerators;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.UpdateServices.RequestGenerators;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using System.Text.Json;
using System.Timers;

using Timer = System.Timers.Timer;

namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.UpdateServices
{
    /// <summary>
    /// Sends the stored pending updates to their products over MQTT and records the products'
    /// answers. The updates of one product that are runnable at the same time go in one request,
    /// matched to its reply by the numeric request Id. An update that fails or gets no reply within
    /// the command timeout is retried after the retry interval until the retry number is reached.
    /// </summary>
    public class UpdateService : BaseMqttMessageConsumer, IUpdateService
    {
        #region Fields

        /// <summary>
        /// Period of the pass that sends runnable updates and expires unanswered requests.
        /// </summary>
        public static int UPDATE_CHECK_INTERVALL_MS = 10000;

        /// <summary>
        /// Kept to resolve the collaborators in Initialize and to open scopes for the BL services
        /// the request generators need.
        /// </summary>
        private readonly IServiceProvider _rootServiceProvider;
        private readonly IInterServiceSignalClient _interServiceSignalClient;

        /// <summary>
        /// Guards the increment of the request Id counter; it is static, so every instance shares
        /// it.
        /// </summary>
        private static readonly object _updateRequestLockObject = new();
        /// <summary>
        /// One slot: a pass that finds it taken returns at once instead of queuing, so passes never
        /// overlap.
        /// </summary>
        private readonly SemaphoreSlim _processingSemaphore = new(1, 1);

        /// <summary>
        /// These fields are null until Initialize resolves them; the constructor only stores the
        /// provider and the signal client.
        /// </summary>
        private ICollectService _collectService;
        private ILicenseService _licenseService;
        private IDeploymentService _deploymentService;
        private SettingBL _settingBL;
        private UpdateBL _updateBL;
        private Timer? _updateCheckTimer = null;
        /// <summary>
        /// Source of the request Ids; Initialize resets it to 0, so the first request sent gets Id
        /// 1.
        /// </summary>
        private int _updateRequestId;

        /// <summary>
        /// Requests sent and not answered yet, by request Id.
        /// </summary>
        private ConcurrentDictionary<int, SentUpdateRequest> _updateRequestId2SentUpdateRequests { get; set; } = new();

        #endregion

        #region Constructors

        public UpdateService(IServiceProvider serviceProvider, ILogger<UpdateService> logger, IClientManagerInterface clientManagerInterface, IInterServiceSignalClient interServiceSignalClient) : base(logger, clientManagerInterface)
        {
            _rootServiceProvider = serviceProvider;
            _interServiceSignalClient = interServiceSignalClient;
        }

        #endregion

        #region IOperationalService

        public int InitializationOrder => 5;

        public string Name => "UpdateService";

        /// <summary>
        /// Resolves every collaborator before registering handlers, because a reply or signal
        /// handler may run as soon as it is registered and needs _settingBL and _updateBL.
        /// </summary>
        public void Initialize()
        {
            _logger.LogDebug("Initialize UpdateService");

            _collectService = _rootServiceProvider.GetRequiredService<ICollectService>();
            _licenseService = _rootServiceProvider.GetRequiredService<ILicenseService>();
            _deploymentService = _rootServiceProvider.GetRequiredService<IDeploymentService>();
            // Base-class field; Publish in SendUpdateRequests goes through it.
            _mqttClientService = _rootServiceProvider.GetRequiredService<IMqttClientService>();
            _settingBL = _rootServiceProvider.GetRequiredService<SettingBL>();
            _updateBL = _rootServiceProvider.GetRequiredService<UpdateBL>();
            _updateRequestId = 0;
            InitializeMqttTopics();
            RegisterMqttConsumer();
            RegisterInterServiceSignalHandlers();
        }

        /// <summary>
        /// The null check keeps a second Start without a Stop from creating a second timer that
        /// would double the passes.
        /// </summary>
        public void Start()
        {
            _logger.LogDebug("Start UpdateService");

            if (_updateCheckTimer == null)
            {
                // The interval is read when the timer is created, so a change to
                // UPDATE_CHECK_INTERVALL_MS only affects timers created afterwards.
                _updateCheckTimer = new Timer(UPDATE_CHECK_INTERVALL_MS);
                _updateCheckTimer.Elapsed += CheckUpdates;
                _updateCheckTimer.AutoReset = true;
                _updateCheckTimer.Enabled = true;
            }
            // Runs one pass at once instead of waiting for the first tick; the task is not
            // awaited, and its exceptions are caught inside SendPendingUpdatesAsync.
            _ = SendPendingUpdatesAsync();
        }

        public void Stop()
        {
            _logger.LogDebug("Stop UpdateService");
            _updateCheckTimer?.Stop();
            _updateCheckTimer?.Dispose();
            _updateCheckTimer = null;
            // The topic handlers are cleared, so Initialize must run again before a restart, or no
            // reply is handled.
            _mqqtMessageTopicPrefix2MessageHandlers.Clear();
            // Replies arriving after Stop find no entry and are ignored.
            _updateRequestId2SentUpdateRequests.Clear();
        }

        #endregion

        #region IUpdateService

        /// <summary>
        /// Automatic updates (status setting, end of high volume data collection) were stored: the
        /// runnable ones are sent now.
        /// </summary>
        public void HandleAutomaticUpdateChanges()
        {
            _ = SendPendingUpdatesAsync();
        }

        /// <summary>
        /// Replies still awaited from the deleted product are forgotten; its updates go with it.
        /// </summary>
        public void HandleProductDeletion(string productId)
        {
            // The matching pairs are copied before removal, and each is then removed by key.
            foreach (var sentUpdateRequest in _updateRequestId2SentUpdateRequests.Where(pair => pair.Value.ProductId == productId).ToList())
            {
                _updateRequestId2SentUpdateRequests.TryRemove(sentUpdateRequest.Key, out _);
            }
        }

        public void SendAutomaticMultipleStatusSettingUpdateRequests(IEnumerable<string> productIds, int licenseStatusInterval)
        {
            // Only stores the requests through UpdateBL; they are sent by a later pass of
            // SendPendingUpdatesAsync.
            _updateBL.AddAutomaticMultipleStatusSettingUpdateRequests(productIds, licenseStatusInterval);
        }

        #endregion

        #region Mqtt Updates

        public override void InitializeMqttTopics()
        {
            // The reply topic begins with the same prefix that SendUpdateRequests uses to build
            // the request topic.
            _mqqtMessageTopicPrefix2MessageHandlers.Add(MqttTopics.COMMAND_UPDATE_TOPIC_PREFIX, HandleMqttCommandUpdateMessage);
        }

        /// <summary>
        /// Each result of the reply settles the sent update with the same Id. A reply to an unknown
        /// or expired request is ignored.
        /// </summary>
        public void HandleMqttCommandUpdateMessage(string messagePayload)
        {
            _logger.LogInformation("UpdateService Command Update Message received : " + messagePayload);
            (bool success, MultipleUpdateResponse multipleUpdateResponse, string error) = messagePayload.TryDeserialize<MultipleUpdateResponse>();
            if (!success)
            {
                _logger.LogError("UpdateService : error during parsing update response, error is : " + error);
                return;
            }

            // The Id travels as a string and is parsed back to the int key. TryRemove claims the
            // entry atomically, so whichever of this handler and the expiry pass removes it first
            // is the only one to settle its updates.
            if (!int.TryParse(multipleUpdateResponse.Id, out int updateRequestId) || !_updateRequestId2SentUpdateRequests.TryRemove(updateRequestId, out SentUpdateRequest sentUpdateRequest))
            {
                _logger.LogWarning("UpdateService : no update request awaits the response " + multipleUpdateResponse.Id);
                return;
            }

            // Read once per reply; its retry number and retry interval decide, for each failure,
            // between MustRetry and the final status.
            CommandSetting commandSetting = _settingBL.GetCurrentSetting<CommandSetting>();
            List<Update> settledUpdates = [];
            foreach (Update update in sentUpdateRequest.Updates)
            {
                // Results are matched by update Id. For example, if updates 7 and 9 were sent and
                // the reply only lists 7, update 9 is treated as a failure with InError as its
                // final status.
                UpdateResponse? updateResponse = multipleUpdateResponse.UpdateResults?.FirstOrDefault(r => r.Id == update.Id);
                if (updateResponse == null)
                {
                    SetUpdateFailure(update, commandSetting, EUpdateStatus.InError, "No result for this update in the product response");
                }
                else if (updateResponse.State == ECommanState.Success)
                {
                    update.Status = EUpdateStatus.Done;
                    update.StatusDetails = "Success";
                    if (update is HighVolumeDataCollectionUpdate highVolumeDataCollectionUpdate)
                    {
                        HandleHighVolumeDataCollectionChanges(highVolumeDataCollectionUpdate);
                    }
                }
                else
                {
                    // A Timeout result maps to the Timeout status and any other non-success result
                    // maps to InError; when no error message is given, the details fall back to
                    // the state name.
                    SetUpdateFailure(update, commandSetting, updateResponse.State == ECommanState.Timeout ? EUpdateStatus.Timeout : EUpdateStatus.InError, updateResponse.ErrorMessage ?? updateResponse.State.ToString());
                }
                settledUpdates.Add(update);
            }
            // The statuses are stored before the deployment service is told, so it sees the stored
            // results.
            _updateBL.UpdateUpdateStatuses(settledUpdates);
            HandleDeploymentUpdateTerminations(settledUpdates);
            // The answered updates no longer count as sent, so other runnable updates of the
            // product can go in a new request now.
            _ = SendPendingUpdatesAsync();
        }

        /// <summary>
        /// A done collection update gives the product its collection state, options and end time
        /// (after its duration), at which the collect service stops the collection.
        /// </summary>
        private void HandleHighVolumeDataCollectionChanges(HighVolumeDataCollectionUpdate update)
        {
            update.Data.DeductOptions();
            // For example, Duration_H 24 gives an end 24 hours from now; without a duration, the
            // end passed on is null.
            DateTime? endDateTime_Utc = update.Data.Duration_H is int duration_H ? DateTime.UtcNow.AddHours(duration_H) : null;
            // A data type other than roaming data or syslogs gets no collect service call.
            if (update.Data.DataType == EHighVolumeDataType.RoamingData)
            {
                _collectService.HandleProductRoamingCollectionChanges(update.ProductId, update.Data.State, update.Data.Options as RoamingCollectionOptions, endDateTime_Utc, update.UserName);
            }
            else if (update.Data.DataType == EHighVolumeDataType.Syslogs)
            {
                _collectService.HandleProductSyslogCollectionChanges(update.ProductId, update.Data.State, update.Data.Options as SyslogCollectionOptions, endDateTime_Utc, update.UserName);
            }
        }

        private int GetUpdateRequestId()
        {
            lock (_updateRequestLockObject)
            {
                // Pre-increment under the lock gives each request a distinct Id: 1, 2, 3 and so
                // on, until Initialize resets the counter.
                return ++_updateRequestId;
            }
        }

        /// <summary>
        /// Runs on a timer thread. Expiry comes first so that timed-out requests leave the
        /// dictionary, and their updates are no longer excluded as in flight when the pass runs.
        /// </summary>
        private void CheckUpdates(object source, ElapsedEventArgs e)
        {
            ExpireUnansweredUpdateRequests();
            _ = SendPendingUpdatesAsync();
        }

        /// <summary>
        /// A request unanswered after the command timeout settles its updates as timed out (or to
        /// retry).
        /// </summary>
        private void ExpireUnansweredUpdateRequests()
        {
            try
            {
                CommandSetting commandSetting = _settingBL.GetCurrentSetting<CommandSetting>();
                // For example, with Timeout_S 60 at 12:00:00 the limit is 11:59:00, so a request
                // sent at 11:58:30 expires and one sent at 11:59:30 does not.
                DateTime limitDateTime_Utc = DateTime.UtcNow.AddSeconds(-commandSetting.Timeout_S);
                List<Update> expiredUpdates = [];
                foreach (var sentUpdateRequest in _updateRequestId2SentUpdateRequests.Where(pair => pair.Value.SendingDateTime_Utc <= limitDateTime_Utc).ToList())
                {
                    // A reply may have removed the entry since the snapshot; in that case the
                    // reply handler settles it and it is skipped here.
                    if (_updateRequestId2SentUpdateRequests.TryRemove(sentUpdateRequest.Key, out _))
                    {
                        // Timeout becomes the status only once the attempts reach the retry
                        // number; before that the update turns to MustRetry.
                        sentUpdateRequest.Value.Updates.ForEach(update => SetUpdateFailure(update, commandSetting, EUpdateStatus.Timeout, "Update timeout"));
                        expiredUpdates.AddRange(sentUpdateRequest.Value.Updates);
                    }
                }
                _updateBL.UpdateUpdateStatuses(expiredUpdates);
                HandleDeploymentUpdateTerminations(expiredUpdates);
            }
            catch (Exception exception)
            {
                _logger.LogError("UpdateService : Cannot expire update requests, error: " + exception.Message);
            }
        }

        /// <summary>
        /// Sends every runnable update whose time has come, grouped by product. Updates the product
        /// licence does not cover are refused; those of unreachable products, or already awaiting a
        /// reply, wait for a later pass.
        /// </summary>
        private async Task SendPendingUpdatesAsync()
        {
            // With a zero wait, a trigger that arrives during a pass is dropped. Work it would
            // have done is picked up by a later trigger, at the latest the next timer tick.
            if (!await _processingSemaphore.WaitAsync(0))
            {
                return;
            }
            try
            {
                CommandSetting commandSetting = _settingBL.GetCurrentSetting<CommandSetting>();
                DateTime now_Utc = DateTime.UtcNow;
                // Ids of updates still awaiting a reply, so they are not sent a second time.
                HashSet<int> sentUpdateIds = _updateRequestId2SentUpdateRequests.Values.SelectMany(r => r.Updates).Select(u => u.Id).ToHashSet();
                // A MustRetry update waits for its next attempt time. With a 5 minute retry
                // interval, it is skipped by every pass until 5 minutes after its failure.
                List<Update> pendingUpdates = GetPendingRunnableUpdates()
                    .Where(u => u.NextAttemptExecutionDateTime_Utc <= now_Utc && !sentUpdateIds.Contains(u.Id))
                    .ToList();

                List<Update> changedUpdates = [];
                // One request per product per pass carries all of that product's runnable updates.
                foreach (IGrouping<string, Update> productUpdates in pendingUpdates.GroupBy(u => u.ProductId))
                {
                    List<(Update, UpdateRequest)> updateRequests = [];
                    // Sorting by Id puts the commands in the request in Id order.
                    foreach (Update update in productUpdates.OrderBy(u => u.Id))
                    {
                        // An unlicensed update ends in InError at once; it is not retried and its
                        // attempt count does not change.
                        if (!_licenseService.IsAuthorized(update.ProductId, LicenseTools.GetUpdateLicensedFeature(update.UpdateType)))
                        {
                            update.Status = EUpdateStatus.InError;
                            update.StatusDetails = "Product non licensed";
                            changedUpdates.Add(update);
                            continue;
                        }
                        // An unreachable product leaves its updates untouched, with no attempt
                        // counted, so a later pass tries them again.
                        if (!_collectService.IsProductReachable(update.ProductId))
                        {
                            continue;
                        }

                        UpdateRequestGenerationResult result = await GetUpdateRequestGenerator(update).GetUpdateRequestAsync();
                        if (!result.IsGenerated)
                        {
                            // A generation failure counts as an attempt so that retries stay
                            // bounded. For example, with RetryNumber 3 and 2 attempts, the count
                            // becomes 3, which is not below 3, so the status is a final InError.
                            update.AttemptsNumber++;
                            SetUpdateFailure(update, commandSetting, EUpdateStatus.InError, result.ErrorMessage);
                            changedUpdates.Add(update);
                            continue;
                        }
                        updateRequests.Add((update, result.UpdateRequest));
                    }

                    // When every update of the product was skipped or failed, nothing is published
                    // for it.
                    if (updateRequests.Any())
                    {
                        // SendUpdateRequests stores the sent updates itself, so they are not added
                        // to changedUpdates.
                        SendUpdateRequests(productUpdates.Key, updateRequests);
                    }
                }
                // An exception from a generator or from its creation skips this storing, so the
                // changes made earlier in the pass are not stored.
                _updateBL.UpdateUpdateStatuses(changedUpdates);
                HandleDeploymentUpdateTerminations(changedUpdates);
            }
            catch (Exception exception)
            {
                _logger.LogError("UpdateService : Cannot send pending updates, error: " + exception.Message);
            }
            finally
            {
                // Released in finally so that a failed pass cannot block every later pass.
                _processingSemaphore.Release();
            }
        }

        private void SendUpdateRequests(string productId, List<(Update, UpdateRequest)> updateRequests)
        {
            // The reply carries this Id back, and the reply handler parses it to find the awaited
            // request.
            MultipleUpdateRequest multipleUpdateRequest = new()
            {
                Id = GetUpdateRequestId(),
                UpdateCommands = updateRequests.Select(ur => ur.Item2).ToArray()
            };
            List<Update> sentUpdates = updateRequests.Select(ur => ur.Item1).ToList();
            DateTime now_Utc = DateTime.UtcNow;
            sentUpdates.ForEach(update =>
            {
                update.Status = EUpdateStatus.InProgress;
                update.StatusDetails = "Update request sent";
                update.ExecutionDateTime_Utc = now_Utc;
                // The count goes up on each send, so the first send makes it 1. With RetryNumber
                // 3, failures after attempts 1 and 2 give MustRetry, and a failure after attempt 3
                // gives the final status.
                update.AttemptsNumber++;
            });
            // Stored before publishing, so it does not overwrite the status a fast reply stores.
            _updateBL.UpdateUpdateStatuses(sentUpdates);

            // The awaiter is added before publishing, so a fast reply finds it.
            _updateRequestId2SentUpdateRequests[multipleUpdateRequest.Id] = new SentUpdateRequest()
            {
                ProductId = productId,
                SendingDateTime_Utc = now_Utc,
                Updates = sentUpdates
            };
            // The topic is the prefix, the client id, the product id and "request", joined by
            // slashes. Null properties are left out of the JSON payload.
            _mqttClientService.Publish($"{MqttTopics.COMMAND_UPDATE_TOPIC_PREFIX}{_clientManagerInterface.GetClientId()}/{productId}/request", JsonSerializer.Serialize(multipleUpdateRequest, new JsonSerializerOptions()
            {
                DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
            }));
            _logger.LogInformation($"UpdateService : update request {multipleUpdateRequest.Id} sent to product {productId} ({string.Join(", ", sentUpdates.Select(u => u.UpdateType.GetDescription()))})");
        }

        /// <summary>
        /// A failed attempt is retried after the retry interval until the attempts reach the retry
        /// number; the last failure keeps the given final status.
        /// </summary>
        private static void SetUpdateFailure(Update update, CommandSetting commandSetting, EUpdateStatus finalStatus, string statusDetails)
        {
            update.StatusDetails = statusDetails;
            // For example, with RetryNumber 0 every failure is final. With RetryInterval_M 5, a
            // retried update becomes runnable again 5 minutes from now.
            if (update.AttemptsNumber < commandSetting.RetryNumber)
            {
                update.Status = EUpdateStatus.MustRetry;
                update.NextAttemptExecutionDateTime_Utc = DateTime.UtcNow.AddMinutes(commandSetting.RetryInterval_M);
            }
            else
            {
                update.Status = finalStatus;
            }
        }

        /// <summary>
        /// Covers eleven update types; an update of a type not listed here is never fetched or
        /// sent.
        /// </summary>
        private List<Update> GetPendingRunnableUpdates()
        {
            return
            [
                .. _updateBL.GetPendingRunnableUpdates<FirmwareUpdate>(),
                .. _updateBL.GetPendingRunnableUpdates<ConfigurationFileUpdate>(),
                .. _updateBL.GetPendingRunnableUpdates<ConfigurationTemplateUpdate>(),
                .. _updateBL.GetPendingRunnableUpdates<SystemUpdate>(),
                .. _updateBL.GetPendingRunnableUpdates<WirelessElementUpdate>(),
                .. _updateBL.GetPendingRunnableUpdates<WirelessInterfaceUpdate>(),
                .. _updateBL.GetPendingRunnableUpdates<NetworkInterfaceUpdate>(),
                .. _updateBL.GetPendingRunnableUpdates<WebServerUpdate>(),
                .. _updateBL.GetPendingRunnableUpdates<StatusSettingUpdate>(),
                .. _updateBL.GetPendingRunnableUpdates<HighVolumeDataCollectionUpdate>(),
                .. _updateBL.GetPendingRunnableUpdates<ResetToFactoryUpdate>(),
            ];
        }

        /// <summary>
        /// Filtered updates (wireless element, wireless interface, network interface) apply to the
        /// items of the product their filters select.
        /// </summary>
        private IUpdateRequestGenerator GetUpdateRequestGenerator(Update update)
        {
            using IServiceScope scope = _rootServiceProvider.CreateScope();
            // The configuration template, wireless and network cases read their data through BL
            // services resolved from the scope; the other cases only use the update or long-lived
            // services.
            switch (update)
            {
                case FirmwareUpdate firmwareUpdate:
                    return new FirmwareUpdateRequestGenerator(firmwareUpdate, _clientManagerInterface, _settingBL, _rootServiceProvider);
                case ConfigurationFileUpdate configurationFileUpdate:
                    return new ConfigurationFileUpdateRequestGenerator(configurationFileUpdate, _clientManagerInterface, _settingBL, _rootServiceProvider);
                case ConfigurationTemplateUpdate configurationTemplateUpdate:
                    // The template is looked up by the ReferenceConfigurationId stored in the
                    // update data.
                    ReferenceConfigurationTemplate referenceConfigurationTemplate = scope.ServiceProvider.GetRequiredService<ReferenceConfigurationBL>().GetReferenceConfiguration<ReferenceConfigurationTemplate>(configurationTemplateUpdate.Data.ReferenceConfigurationId);
                    return new ConfigurationTemplateUpdateRequestGenerator(configurationTemplateUpdate, referenceConfigurationTemplate, _clientManagerInterface, _settingBL, _rootServiceProvider);
                case SystemUpdate systemUpdate:
                    return new SystemUpdateRequestGenerator(systemUpdate);
                case WirelessElementUpdate wirelessElementUpdate:
                    // Every wireless element is read, then narrowed to this product, then to the
                    // update filters; the generator gets only the names of the elements kept.
                    IQueryable<WirelessElement> wirelessElements = scope.ServiceProvider.GetRequiredService<WirelessInterfaceBL>().GetAllWirelessItems<WirelessElement>().Where(we => we.ProductId == update.ProductId).AsQueryable();
                    return new WirelessElementUpdateRequestGenerator(wirelessElementUpdate, UpdateFilterApplicator.GetFilteredItems(wirelessElements, wirelessElementUpdate.Filters, wirelessElementUpdate.FilterLogicalOperator).Select(we => we.Name).ToList());
                case WirelessInterfaceUpdate wirelessInterfaceUpdate:
                    IQueryable<WirelessInterface> wirelessInterfaces = scope.ServiceProvider.GetRequiredService<WirelessInterfaceBL>().GetFullFilteredWirelessInterfaces(wi => wi.ProductId == update.ProductId).AsQueryable();
                    return new WirelessInterfaceUpdateRequestGenerator(wirelessInterfaceUpdate, UpdateFilterApplicator.GetFilteredItems(wirelessInterfaces, wirelessInterfaceUpdate.Filters, wirelessInterfaceUpdate.FilterLogicalOperator).Select(wi => wi.Name).ToList());
                case NetworkInterfaceUpdate networkInterfaceUpdate:
                    IQueryable<NetworkInterface> networkInterfaces = scope.ServiceProvider.GetRequiredService<NetworkInterfaceBL>().GetFilteredNetworkInterfaces(ni => ni.ProductId == update.ProductId).AsQueryable();
                    // Unlike the wireless cases, this generator gets the filtered interfaces
                    // themselves rather than their names.
                    return new NetworkInterfaceUpdateRequestGenerator(networkInterfaceUpdate, UpdateFilterApplicator.GetFilteredItems(networkInterfaces, networkInterfaceUpdate.Filters, networkInterfaceUpdate.FilterLogicalOperator).ToList());
                case WebServerUpdate webServerUpdate:
                    return new WebServerUpdateRequestGenerator(webServerUpdate, _clientManagerInterface, _settingBL, _rootServiceProvider);
                case StatusSettingUpdate statusSettingUpdate:
                    // The intervals come from the product licence, whatever the stored data says.
                    int licenseStatusInterval_S = LicenseTools.GetLicenseLevelStatusInterval(_licenseService.GetProductLicenseLevel(update.ProductId));
                    // The licence interval is passed for both intervals of the generator.
                    return new StatusSettingUpdateRequestGenerator(statusSettingUpdate, licenseStatusInterval_S, licenseStatusInterval_S);
                case HighVolumeDataCollectionUpdate highVolumeDataCollectionUpdate:
                    return new HighVolumeDataCollectionUpdateRequestGenerator(highVolumeDataCollectionUpdate);
                case ResetToFactoryUpdate resetToFactoryUpdate:
                    return new ResetToFactoryUpdateRequestGenerator(resetToFactoryUpdate);
                default:
                    // The exception reaches the catch of SendPendingUpdatesAsync and ends the
                    // whole pass, including the products not yet handled.
                    throw new ArgumentException("Unknown update type " + update.UpdateType);
            }
        }

        /// <summary>
        /// A deployment is told the end of its updates: failure as soon as one ends in error,
        /// success when its firmware or configuration template update is done.
        /// </summary>
        private void HandleDeploymentUpdateTerminations(List<Update> updates)
        {
            // Only updates tied to a group assignment belong to a deployment.
            foreach (Update update in updates.Where(u => u.GroupAssignmentId != null))
            {
                // Cancelled counts as a failure; updates still InProgress or MustRetry are skipped
                // because they have not ended.
                bool isFailed = update.Status == EUpdateStatus.InError || update.Status == EUpdateStatus.Timeout || update.Status == EUpdateStatus.Cancelled;
                if (!isFailed && update.Status != EUpdateStatus.Done)
                {
                    continue;
                }
                // The firmware version is sent only for a successful firmware update and the
                // template hash only for a successful template update; otherwise both are null.
                _deploymentService.HandleUpdateTermination(new DeploymentUpdateTerminationData()
                {
                    GroupAssignmentId = update.GroupAssignmentId,
                    DeployedFirmwareVersion = !isFailed ? (update as FirmwareUpdate)?.Data.TargetFirmwareVersion : null,
                    DeployedCustomizedConfigurationHash = !isFailed ? (update as ConfigurationTemplateUpdate)?.Data.TargetConfigurationTemplateHash : null,
                    IsSuccess = !isFailed
                });
            }
        }

        #endregion

        #region Inter Services Signal

        public void RegisterInterServiceSignalHandlers()
        {
            _interServiceSignalClient.RegisterSignalHandler<UpdateUpdatedInterServiceSignal>(HandleUpdateUpdatedInterServiceSignal);
        }

        /// <summary>
        /// Updates created or changed elsewhere are sent at once when runnable.
        /// </summary>
        public void HandleUpdateUpdatedInterServiceSignal(string signalPayload, string associatedClientId)
        {
            // The payload and client id are not read; any such signal triggers a full pass over
            // all products.
            _ = SendPendingUpdatesAsync();
        }

        #endregion

        /// <summary>
        /// One published request awaiting the product reply.
        /// </summary>
        private class SentUpdateRequest
        {
            /// <summary>
            /// Used to forget awaited requests when the product is deleted.
            /// </summary>
            public string ProductId { get; set; }
            /// <summary>
            /// Compared against the command timeout by the expiry pass.
            /// </summary>
            public DateTime SendingDateTime_Utc { get; set; }
            /// <summary>
            /// These are the same Update objects that were sent; the reply handler and the expiry
            /// pass change and store them.
            /// </summary>
            public List<Update> Updates { get; set; } = [];
        }
    }
}
