/*
 * Creates and tracks device updates: it pushes IP address changes to devices over local UDAP
 * requests, with retries and polling to confirm each change. It queues automatic status-setting
 * and high-volume-data-stop updates in the operational repository, and marks dependent updates as
 * blocked when their prerequisite fails. Repository changes are announced to the other services
 * with a generic "updates changed" signal, while each step of an IP change sends a per-device IP
 * signal through the same inter-service client. SettingBL is resolved from the root service
 * provider when an IP batch starts, and listening ports taken from LocalRequestHandler are handed
 * back once they are no longer needed.
 */
using Allanor.WaveManager.Communication.Data.InterServiceRequests;
using Allanor.WaveManager.Communication.Data.InterServiceSignals;
using Allanor.WaveManager.Communication.Services;
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Communication.Services.OperationalService.DiscoveryServices.Local;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Models.Updates;
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;
using Allanor.WaveManager.Data.Services.LaunchSettingServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Updates;
using Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.UpdateServices;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;

namespace Allanor.WaveManager.WorkerService.Services.BusinessLogicServices
{
    public class UpdateBL : IWmWorkerBL
    {
        private readonly ILogger<UpdateBL> _logger;
        private readonly IOperationalRepository _repository;
        private readonly IInterServiceSignalClient _interServiceSignalClient;
        private readonly IUpdateService _updateService;
        /// <summary>
        /// Filled in by CreateMultipleIPAdressUpdates through GetRequiredService at call time; it
        /// stays null until that method has run once.
        /// </summary>
        private SettingBL? _settingBL;
        private readonly IServiceProvider _rootServiceProvider;

        public UpdateBL(
            ILogger<UpdateBL> logger,
            IOperationalRepository repository,
            IInterServiceSignalClient interServiceSignalClient,
            IUpdateService updateService,
            IServiceProvider serviceProvider)
        {
            _logger = logger;
            _repository = repository;
            _interServiceSignalClient = interServiceSignalClient;
            _updateService = updateService;
            _rootServiceProvider = serviceProvider;
        }

        /// <summary>
        /// Returns updates of type TUpdate that are Scheduled or MustRetry and whose prerequisite
        /// is absent or Done. A dependent whose required update is InError, Cancelled or Blocked is
        /// never returned, so it waits until UpdateUpdateStatuses marks it Blocked.
        /// </summary>
        internal List<TUpdate> GetPendingRunnableUpdates<TUpdate>() where TUpdate : Update
        {
            return _repository
                .Where<TUpdate>(u =>
                // Update status is pending or pending with error
                ((int)u.Status == (int)EUpdateStatus.Scheduled || (int)u.Status == (int)EUpdateStatus.MustRetry) &&
                // Update has no required update
                ((u.RequiredUpdate == null) ||
                // Required Update is Success
                    (u.RequiredUpdate.Status == EUpdateStatus.Done)));
        }

        #region IPAddressUpdate
        public static int IPADRESS_UPDATE_RETRY_DELAY_S = 2;

        /// <summary>
        /// Used as the timeout of every UDAP set-IP request and of every IP fetch made while
        /// confirming.
        /// </summary>
        private const int IPADRESS_UPDATE_TIMEOUT_S = 3;
        /// <summary>
        /// Together with GET_IP_INTERVALL_S this bounds confirmation: 12 checks × 5 s of delay = 60
        /// s of waiting per attempt, plus the time each fetch takes.
        /// </summary>
        private const int NB_OF_GET_IP_RETRY = 12;
        private const int GET_IP_INTERVALL_S = 5;

        /// <summary>
        /// Runs one parallel task per request item, and each task retries up to RetryNumber times.
        /// Mask, gateway, DHCP flag and password are shared by the whole batch, while MAC,
        /// interface and new IP come from each item. Responses appear in the order the tasks start,
        /// not in request order, so callers match them by ItemId.
        /// </summary>
        public async Task<CreateMultipleOperationResponseDTO> CreateMultipleIPAdressUpdates(MultipleLocalIPAddressUpdateRequestDTO updateIPAddressRequestDTO)
        {
            List<CreateOperationResponseDTO> createOperationResponses = [];

            try
            {
                _settingBL = _rootServiceProvider.GetRequiredService<SettingBL>();
                var currentCommandSetting = _settingBL.GetCurrentSetting<CommandSetting>();

                var usedPorts = new ConcurrentBag<int>();
                var tasks = new List<Task>();

                foreach (var item in updateIPAddressRequestDTO.RequestItems)
                {
                    tasks.Add(Task.Run(async () =>
                    {
                        var createOperationResponse = new CreateOperationResponseDTO()
                        {
                            ItemId = item.Id,
                            ForItemId = item.Id,
                        };
                        // The response is added before any work begins and its fields are set
                        // later; the lock is needed because several tasks append to the same List
                        // at once.
                        lock (createOperationResponses)
                        {
                            createOperationResponses.Add(createOperationResponse);
                        }

                        // IPAddress.Parse throws on a malformed address, mask or gateway. That
                        // exception faults the task, resurfaces at Task.WhenAll, and turns the
                        // whole batch into failures in the catch block.
                        UdapIPAddressUpdateRequest udapIPAddressUpdateRequest = new()
                        {
                            MACAddress = item.MACAddress,
                            InterfaceIPAddress = item.ListeningInterfaceIPAddress,
                            InterfaceName = item.ListeningInterfaceName,

                            NewIPAddress = IPAddress.Parse(item.IPAddress),
                            IPMask = IPAddress.Parse(updateIPAddressRequestDTO.Mask),
                            IPGateway = IPAddress.Parse(updateIPAddressRequestDTO.GateWay),
                            IsDhcpEnabled = updateIPAddressRequestDTO.IsDhcpEnabled,
                            Password = updateIPAddressRequestDTO.Password ?? "",

                            Timeout_S = IPADRESS_UPDATE_TIMEOUT_S,

                            IsProductInEmergencyUpgrade = (item.Code == (int)EProductBootCode.IsUpgraading),
                            ListeningPort = LocalRequestHandler.GetFreePort(11000),
                        };
                        // Ports are collected in a thread-safe bag so they can all be released
                        // after every task has finished.
                        usedPorts.Add(udapIPAddressUpdateRequest.ListeningPort);

                        // With RetryNumber 3, the attempts are labelled 1/3, 2/3 and 3/3. A
                        // confirmation failure moves on to the next attempt, while an invalid
                        // password ends the loop at once. With a RetryNumber of 0 or less, no
                        // attempt runs and the response keeps the values it was created with.
                        for (int attempt = 1; attempt <= currentCommandSetting.RetryNumber; attempt++)
                        {
                            var updateResult = await TryToUpdateIPAddressAsync(udapIPAddressUpdateRequest,
                                $"IP address update attemp ({attempt}/{currentCommandSetting.RetryNumber})");

                            // Item1 is true only when the device was seen to apply the new
                            // address.
                            if (updateResult.Item1)
                            {
                                createOperationResponse.IsCreated = true;
                                createOperationResponse.ErrorMessage = string.Empty;
                                break;
                            }

                            // Item2 is false only for an AccessDenied reply, which a retry cannot
                            // change.
                            if (!updateResult.Item2)
                            {
                                // Invalid password: stop retrying
                                createOperationResponse.IsCreated = false;
                                createOperationResponse.ErrorMessage = updateResult.Item3;
                                break;
                            }
                            else
                            {
                                // Retryable failure: the message is recorded and the loop
                                // continues, so after the last attempt the final message remains.
                                createOperationResponse.IsCreated = false;
                                createOperationResponse.ErrorMessage = updateResult.Item3;
                            }
                        }
                    }));
                }

                // Awaiting WhenAll rethrows a task's exception, which sends control to the catch
                // block before the ports are released.
                await Task.WhenAll(tasks);
                foreach (var usedPort in usedPorts)
                {
                    LocalRequestHandler.UnassignPort(usedPort);
                }

                return new CreateMultipleOperationResponseDTO()
                {
                    CreateOperationResponses = createOperationResponses.ToArray()
                };
            }
            catch (Exception ex)
            {
                // Reports every item as failed with the same message, including items whose tasks
                // had already succeeded.
                _logger.LogError("Cannot create the ip address update, error: " + ex.Message);

                return new CreateMultipleOperationResponseDTO()
                {
                    CreateOperationResponses = updateIPAddressRequestDTO.RequestItems.Select(r => new CreateOperationResponseDTO
                    {
                        ItemId = r.Id,
                        ForItemId = r.Id,
                        IsCreated = false,
                        ErrorMessage = $"Failed to update ip address, error : {ex.Message}"
                    }).ToArray()
                };
            }
        }

        /// <summary>
        /// Returns (applied, retryable, message). It sends anonymously first; on
        /// AnonymousAccessDenied it resends as "Admin" with the hash code from the first reply.
        /// AccessDenied ends the attempt as non-retryable, and any other reply moves on to
        /// confirmation polling.
        /// </summary>
        private async Task<(bool, bool, string)> TryToUpdateIPAddressAsync(UdapIPAddressUpdateRequest udapIPAddressUpdateRequest, string attempDescription)
        {
            // Send Udap update request
            LocalIPAddressUpdateInterServiceSignal sig = new()
            {
                MACAddress = udapIPAddressUpdateRequest.MACAddress,
                NewIPAddress = udapIPAddressUpdateRequest.NewIPAddress.ToString(),
                IsDhcpEnabled = udapIPAddressUpdateRequest.IsDhcpEnabled,
                Status = EUpdateStatus.InProgress,
                StatusDetails = attempDescription + " using anonymous credentials : sending request ..."

            };
            // The same signal object is changed and resent at each step, so each send carries a
            // serialized snapshot of the current status.
            HandeleUpdateIPAdressInterServiceChange(sig);

            var updateUdapResponse = LocalRequestHandler.SendSetIPAddressRequest(_logger, udapIPAddressUpdateRequest);

            // if anonymous access is denied => try with admin credentials
            if (updateUdapResponse.ErrorCode == (int)EUdapErrorCode.AnonymousAccessDenied)
            {
                sig.Status = EUpdateStatus.InProgress;
                sig.StatusDetails = attempDescription + " using admin credentials : sending request ...";
                HandeleUpdateIPAdressInterServiceChange(sig);

                // These fields stay set on the request object, which the caller reuses, so later
                // attempts for the same item also send the user name and hash code.
                udapIPAddressUpdateRequest.UserName = "Admin";
                udapIPAddressUpdateRequest.HashCode = updateUdapResponse.HashCode;
                updateUdapResponse = LocalRequestHandler.SendSetIPAddressRequest(_logger, udapIPAddressUpdateRequest);
            }

            if (updateUdapResponse.ErrorCode == (int)EUdapErrorCode.AccessDenied)
            {
                sig.Status = EUpdateStatus.InError;
                sig.StatusDetails = "Failed to update IP Address: Invalid password";
                HandeleUpdateIPAdressInterServiceChange(sig);
                return (false, false, "Failed to update IP Address: Invalid password");
            }

            sig.Status = EUpdateStatus.InProgress;
            sig.StatusDetails = attempDescription + " : confirmation of IP address update application in progress ...";
            HandeleUpdateIPAdressInterServiceChange(sig);

            // Can wait up to about a minute before returning.
            var result = await TryToConfirmIPAddressUpdateAsync(udapIPAddressUpdateRequest);
            if (result.Item1)
            {
                sig.Status = EUpdateStatus.Done;
                // On success, the address and DHCP flag reported by the device are preferred; for
                // example, under DHCP the device may hold an address other than the requested one.
                sig.NewIPAddress = result.Item2?.IPAddress ?? udapIPAddressUpdateRequest.NewIPAddress.ToString();
                sig.StatusDetails = "Success";
                sig.IsDhcpEnabled = result.Item2?.IsDhcpEnabled ?? udapIPAddressUpdateRequest.IsDhcpEnabled;
                HandeleUpdateIPAdressInterServiceChange(sig);
            }

            // A failed confirmation sends no InError signal; only the returned message records it.
            return (result.Item1, true, result.Item1 ? string.Empty : "Failed to confirm IP address update application");
        }

        /// <summary>
        /// Delays before each check, so the first fetch happens 5 s after the request. It returns
        /// the first positive check, or (false, null) after 12 negative ones.
        /// </summary>
        private async Task<(bool, UdapIPAddressFetchingResponse?)> TryToConfirmIPAddressUpdateAsync(
        UdapIPAddressUpdateRequest updateRequest)
        {
            _logger.LogInformation($"Starting confirmation process for MAC: {updateRequest.MACAddress}");

            for (int retryNumber = 0; retryNumber < NB_OF_GET_IP_RETRY; retryNumber++)
            {
                await Task.Delay(GET_IP_INTERVALL_S * 1000);
                var result = CheckIPAddressUpdateApplication(updateRequest);
                if (result.Item1)
                {
                    return result;
                }
            }
            return (false, null);
        }

        /// <summary>
        /// Check IP address update application
        /// </summary>
        /// <returns>Tuple : item1 = update is applied, item2 = the IP address fetching response</returns>
        private (bool, UdapIPAddressFetchingResponse?) CheckIPAddressUpdateApplication(UdapIPAddressUpdateRequest updateRequest)
        {
            // Each check takes its own listening port and releases it right after the fetch,
            // whatever the result.
            var localDiscoveryRequest = new LocalDiscoveryRequest
            {
                MACAddress = updateRequest.MACAddress,
                ListeningInterfaceIPAddress = updateRequest.InterfaceIPAddress,
                ListeningInterfaceName = updateRequest.InterfaceName,
                Timeout_S = IPADRESS_UPDATE_TIMEOUT_S,
                ListeningPort = LocalRequestHandler.GetFreePort(11000)
            };

            var getIPresponse = LocalRequestHandler.GetIPAddress(_logger, localDiscoveryRequest);

            LocalRequestHandler.UnassignPort(localDiscoveryRequest.ListeningPort);

            if (getIPresponse.IsResponseReceived)
            {
                if (((getIPresponse.IsDhcpEnabled &&
                        updateRequest.IsDhcpEnabled &&
                        getIPresponse.IPAddress != "0.0.0.0") ||
                        (getIPresponse.IPAddress == updateRequest.NewIPAddress.ToString() &&
                        getIPresponse.IPAddress != "0.0.0.0")))
                {
                    return (true, getIPresponse);
                }

                // A reply was received but did not match; the caller keeps polling.
                return (false, getIPresponse);
            }

            return (false, null);
        }
        #endregion

        #region StatusSettingUpdate
        /// <summary>
        /// Queues one status-setting update per product unless that product already has one that is
        /// Scheduled, InProgress or MustRetry. Both the sampling and output intervals are set to
        /// licenseStatusInterval_S, and the update is due immediately. Inserts happen after the
        /// loop, so a product id listed twice gets two updates.
        /// </summary>
        public void AddAutomaticMultipleStatusSettingUpdateRequests(IEnumerable<string> productIds, int licenseStatusInterval_S)
        {
            try
            {
                List<StatusSettingUpdate> updateRequests = [];

                foreach (var pId in productIds)
                {
                    bool hasNotCompletedUpdate = _repository.Any<StatusSettingUpdate>(u =>
                                        u.ProductId == pId && ((int)u.Status == (int)EUpdateStatus.Scheduled ||
                                                               (int)u.Status == (int)EUpdateStatus.InProgress ||
                                                               (int)u.Status == (int)EUpdateStatus.MustRetry));

                    if (!hasNotCompletedUpdate)
                    {
                        updateRequests.Add(new StatusSettingUpdate
                        {
                            UpdateType = EUpdateType.StatusSettingUpdate,
                            ProductId = pId,
                            UserName = "SYSTEM",
                            PredictedDateTime_Utc = DateTime.UtcNow,
                            NextAttemptExecutionDateTime_Utc = DateTime.UtcNow,
                            ExecutionDateTime_Utc = null,
                            IsPostponed = false,
                            AttemptsNumber = 0,
                            Data = new StatusSettingUpdateData()
                            {
                                SamplingInterval_S = licenseStatusInterval_S,
                                OutputInterval_S = licenseStatusInterval_S
                            },
                        });
                    }
                }

                if (updateRequests.Any())
                {
                    _repository.InsertRange(updateRequests);
                }

                // Both notifications are sent even when nothing was inserted.
                _updateService.HandleAutomaticUpdateChanges();
                HandleUpdateChanges();
            }
            catch (Exception e)
            {
                // Errors are logged and not rethrown, so callers get no sign of failure.
                _logger.LogError(" Failed to create automatic status settng updates, error : " + e.Message);
            }
        }

        /// <summary>
        /// Queues an update that sets collection of the given data type to Disabled, at most one
        /// pending per product and data type. Notifications are sent only when an update was
        /// actually inserted.
        /// </summary>
        public void AddAutomaticStoppingHighVolumeDataCollectionUpdate(string productId, EHighVolumeDataType dataType)
        {
            try
            {
                var currentRequests = _repository.Where<HighVolumeDataCollectionUpdate>(u =>
                                                    u.ProductId == productId && ((int)u.Status == (int)EUpdateStatus.Scheduled ||
                                                                                 (int)u.Status == (int)EUpdateStatus.InProgress ||
                                                                                 (int)u.Status == (int)EUpdateStatus.MustRetry))
                                                       .Where(hvdu => hvdu.Data.DataType == dataType);

                if (!currentRequests.Any())
                {
                    var updateRequest = new HighVolumeDataCollectionUpdate
                    {
                        UpdateType = EUpdateType.HighVolumeDataCollectionUpdate,
                        ProductId = productId,
                        UserName = "SYSTEM",
                        PredictedDateTime_Utc = DateTime.UtcNow,
                        NextAttemptExecutionDateTime_Utc = DateTime.UtcNow,
                        ExecutionDateTime_Utc = null,
                        IsPostponed = false,
                        AttemptsNumber = 0,
                        Data = new HighVolumeDataCollectionUpdateData
                        {
                            DataType = dataType,
                            State = EState.Disabled
                        },
                    };
                    _repository.Insert(updateRequest);
                    _updateService.HandleAutomaticUpdateChanges();
                    HandleUpdateChanges();
                }
            }
            catch (Exception e)
            {
                _logger.LogError(" Failed to create automatic stopping High Volume Data Collection updates, error : " + e.Message);
            }
        }

        #endregion
        #region Handle updates changes
        /// <summary>
        /// Saves the given updates. For each one that ended InError or Cancelled, every waiting
        /// dependent (Scheduled or MustRetry) in the repository is marked Blocked. Everything is
        /// written in a single UpdateRange, followed by one broadcast. Only direct dependents are
        /// blocked here.
        /// </summary>
        internal void UpdateUpdateStatuses(List<Update> updates)
        {
            // An empty list writes nothing and sends no signal.
            if (!updates.Any())
            {
                return;
            }

            try
            {
                var failedUpdateIds = updates
                    .Where(u => u.Status == EUpdateStatus.InError || u.Status == EUpdateStatus.Cancelled)
                    .Select(u => u.Id)
                    .ToHashSet();

                var changed = new List<Update>(updates);

                if (failedUpdateIds.Any())
                {
                    var blockedCandidates = _repository.Where<Update>(u =>
                        u.RequiredUpdateId.HasValue &&
                        failedUpdateIds.Contains(u.RequiredUpdateId.Value) &&
                        (u.Status == EUpdateStatus.Scheduled || u.Status == EUpdateStatus.MustRetry));

                    // Each candidate is changed in place and then added to the write set, so the
                    // Blocked status is saved with the same objects.
                    foreach (var blocked in blockedCandidates)
                    {
                        // The prerequisite is taken from the passed list, which supplied the
                        // failed ids. If its type has no description, the generic message is used.
                        var requiredUpdate = updates.FirstOrDefault(u => u.Id == blocked.RequiredUpdateId);
                        var requiredTypeName = requiredUpdate?.UpdateType.GetDescription();

                        blocked.Status = EUpdateStatus.Blocked;
                        blocked.StatusDetails = string.IsNullOrWhiteSpace(requiredTypeName)
                            ? "Cancelled: required update did not complete successfully"
                            : $"Cancelled: required update ({requiredTypeName}) did not complete successfully";
                    }

                    // Dependents are saved in the same write as the updates that caused the
                    // blocking.
                    changed.AddRange(blockedCandidates);
                }

                _repository.UpdateRange(changed);
                HandleUpdateChanges();
            }
            catch (Exception e)
            {
                _logger.LogError("Cannot update statuses, error: {Error}", e.Message);
            }
        }

        public void HandleUpdateChanges()
        {
            // notify all service that updates changed
            UpdateUpdatedInterServiceSignal sig = new();
            // The signal carries no fields; its id and JSON payload are sent to every service,
            // tagged with this client's id from the launch settings.
            _interServiceSignalClient.SendToAll(new()
            {
                Id = sig.GetId(),
                Payload = JsonSerializer.Serialize(sig),
                AssociatedClientId = LaunchSettingService.GetClientId()
            });
        }

        /// <summary>
        /// Notify all service of the changes done on the Update request
        /// </summary>
        public void HandeleUpdateIPAdressInterServiceChange(LocalIPAddressUpdateInterServiceSignal sig)
        {
            // The signal is serialized at the moment of the call, so later changes by
            // TryToUpdateIPAddressAsync do not alter a message that has already been sent.
            _interServiceSignalClient.SendToAll(new()
            {
                Id = sig.GetId(),
                Payload = JsonSerializer.Serialize(sig),
                AssociatedClientId = LaunchSettingService.GetClientId()
            });
        }
        #endregion
    }
}
