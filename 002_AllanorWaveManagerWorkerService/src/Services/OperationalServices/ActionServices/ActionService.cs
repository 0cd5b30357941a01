/*
 * Sends remote actions to products over MQTT and turns their replies into typed results for other
 * services. Each public action builds request data, and ExecuteAndGetActionData checks that the
 * product is reachable, assigns a fresh id and calls SendActionRequestAsync.
 * SendActionRequestAsync checks the license, stores a TaskCompletionSource under the id, publishes
 * the request, then waits for either the reply or a timeout. Replies arrive through
 * HandleMqttCommandActionMessage, which completes the stored awaiter with the matching id.
 * Initialize must run before any action method, because it resolves the collaborating services and
 * registers the MQTT handler.
 */
using Allanor.WaveManager.Communication.Data.FileSharing;
using Allanor.WaveManager.Communication.Data.InterServiceRequests;
using Allanor.WaveManager.Communication.Services.ClientManagerServices;
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Models.CustomizableData;
using Allanor.WaveManager.Data.Operational.Actions;
using Allanor.WaveManager.Data.Services.LaunchSettingServices;
using Allanor.WaveManager.MqttData.Actions;
using Allanor.WaveManager.MqttData.Actions.ReferenceConfigurations;
using Allanor.WaveManager.MqttData.Enums;
using Allanor.WaveManager.MqttData.Extensions;
using Allanor.WaveManager.Shared.Constants;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.Tools;
using Allanor.WaveManager.WorkerService.Services.BusinessLogicServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.CollectServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.LicenseServices;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.MqttServices;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using MQTTnet.Protocol;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.ActionServices
{
    public class ActionService : BaseMqttMessageConsumer, IActionService
    {
        #region Fields

        /// <summary>
        /// Extra seconds the bandwidth server side is kept active beyond the requested test
        /// duration, so it outlives the client run.
        /// </summary>
        private const int BANDWIDTH_SERVER_ACTIVATION_MARGING_S = 5;
        /// <summary>
        /// Pause in milliseconds between starting the bandwidth server action and sending the
        /// client action, giving the server time to start listening.
        /// </summary>
        private const int BANDWIDTH_SERVER_ACTIVATION_DELAY_MS = 2000;

        private readonly IServiceProvider _rootServiceProvider;
        private readonly IInterServiceSignalClient _interServiceSignalClient;

        /// <summary>
        /// Static lock guarding increments of _actionId in GetActionId.
        /// </summary>
        private static readonly object _actionLockObject = new();

        /// <summary>
        /// Resolved in Initialize rather than injected, so these fields stay null until Initialize
        /// has run.
        /// </summary>
        private ICollectService _collectService;
        private ILicenseService _licenseService;
        private SettingBL _settingBL;
        private ReferenceConfigurationBL _referenceConfigurationBL;
        private int _actionId;
        /// <summary>
        /// Pending awaiters keyed by action id; every read and write locks on the dictionary
        /// itself, because MQTT callbacks and action callers touch it from different threads.
        /// </summary>
        private Dictionary<int, TaskCompletionSource<MultipleActionResponse>> _multipleActionId2MultipleActionResultTasks { get; set; } = new();

        #endregion

        #region Constructors

        /// <summary>
        /// Only stores the root provider and signal client; all other dependencies are resolved
        /// later in Initialize.
        /// </summary>
        public ActionService(IServiceProvider serviceProvider, ILogger<ActionService> logger, IClientManagerInterface clientManagerInterface, IInterServiceSignalClient interServiceSignalClient) : base(logger, clientManagerInterface)
        {
            _rootServiceProvider = serviceProvider;
            _interServiceSignalClient = interServiceSignalClient;
        }

        #endregion

        #region Methods

        #region IOperationalService

        public int InitializationOrder { get { return 4; } }
        public string Name { get { return "ActionService"; } }

        /// <summary>
        /// Resolves dependencies from the root provider, resets the id counter so the first id
        /// issued is 1, then fills the topic handler map before RegisterMqttConsumer is called.
        /// </summary>
        public void Initialize()
        {
            _logger.LogDebug("Initialize ActionService");

            _collectService = _rootServiceProvider.GetRequiredService<ICollectService>();
            _licenseService = _rootServiceProvider.GetRequiredService<ILicenseService>();
            _mqttClientService = _rootServiceProvider.GetRequiredService<IMqttClientService>();
            _settingBL = _rootServiceProvider.GetRequiredService<SettingBL>();
            _referenceConfigurationBL = _rootServiceProvider.GetRequiredService<ReferenceConfigurationBL>();
            _actionId = 0;
            InitializeMqttTopics();
            RegisterMqttConsumer();
            RegisterInterServiceSignalHandlers();
        }

        public void Start()
        {
            _logger.LogDebug("Start ActionService");
        }

        /// <summary>
        /// Clears handlers and pending awaiters; callers still waiting on an action are not
        /// completed here but fall back to their own timeout task, which does not depend on the
        /// dictionary.
        /// </summary>
        public void Stop()
        {
            _logger.LogDebug("Stop ActionService");
            _mqqtMessageTopicPrefix2MessageHandlers.Clear();
            lock (_multipleActionId2MultipleActionResultTasks)
            {
                _multipleActionId2MultipleActionResultTasks.Clear();
            }
        }

        #endregion

        #region Mqtt Actions

        /// <summary>
        /// Any message whose topic starts with this prefix is routed to
        /// HandleMqttCommandActionMessage.
        /// </summary>
        public override void InitializeMqttTopics()
        {
            _mqqtMessageTopicPrefix2MessageHandlers.Add("command/action/", HandleMqttCommandActionMessage);
        }

        /// <summary>
        /// Completes the awaiter registered for the reply's id; replies that fail to parse are
        /// logged, and replies whose id has no awaiter (already timed out or cleared) are dropped
        /// silently.
        /// </summary>
        public void HandleMqttCommandActionMessage(string messagePayload)
        {
            _logger.LogInformation("ActionService Command Action Message received : " + messagePayload);
            (bool success, MultipleActionResponse multipleActionResponse, string error) = messagePayload.TryDeserialize<MultipleActionResponse>();
            if (success)
            {
                // The response carries its id as text, so it is converted to the integer key used
                // when the request was registered.
                int multipleActionResponseId = Convert.ToInt32(multipleActionResponse.Id);
                lock (_multipleActionId2MultipleActionResultTasks)
                {
                    if (_multipleActionId2MultipleActionResultTasks.TryGetValue(multipleActionResponseId, out TaskCompletionSource<MultipleActionResponse> actionResultTask))
                    {
                        actionResultTask.SetResult(multipleActionResponse);
                    }
                }
            }
            else
            {
                _logger.LogError("ActionService : error during parsing action response, error is : " + error);
            }
        }

        /// <summary>
        /// Returns a process-wide increasing id under a lock so concurrent actions never share an
        /// id and cannot complete each other's awaiters.
        /// </summary>
        public int GetActionId()
        {
            lock (_actionLockObject)
            {
                return ++_actionId;
            }
        }

        /// <summary>
        /// Never throws: license refusal, timeout and exceptions all come back as an ActionResponse
        /// whose State says what happened.
        /// </summary>
        private async Task<ActionResponse> SendActionRequestAsync(string storedProductId, ActionRequest actionRequest, int? minimumActionDuration_S = null)
        {
            try
            {
                _logger.LogDebug("ActionService : Send the action request");
                // The licensed feature is derived from the action type, so licensing is checked
                // per product and per kind of action; if refused, nothing is published.
                if (_licenseService.IsAuthorized(storedProductId, LicenseTools.GetActionLicensedFeature(actionRequest.Type)))
                {

                    // A single ActionRequest is wrapped in a MultipleActionRequest sharing the
                    // same id, which is the key the reply handler looks up.
                    TaskCompletionSource<MultipleActionResponse> commandResultTask = new();
                    MultipleActionRequest multipleActionRequest = new()
                    {
                        Id = actionRequest.Id,
                        ActionCommands = new[] { actionRequest }
                    };

                    // add the command result awaiter
                    lock (_multipleActionId2MultipleActionResultTasks)
                    {
                        // Registered before publishing so that a reply arriving very quickly still
                        // finds its awaiter.
                        _multipleActionId2MultipleActionResultTasks[multipleActionRequest.Id] = commandResultTask;
                    }

                    // send the command
                    _mqttClientService.Publish($"command/action/{_clientManagerInterface.GetClientId()}/{storedProductId}/request", JsonSerializer.Serialize(multipleActionRequest, new JsonSerializerOptions()
                    {
                        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
                    }));
                    // Null-valued properties were left out of the published JSON; the timeout is
                    // then read from the current command settings on each call.
                    CommandSetting settings = _settingBL.GetCurrentSetting<CommandSetting>();
                    // The wait is the larger of the caller's minimum and the configured timeout;
                    // with a minimum of 35 s and Timeout_S of 30, the wait is 35 s, while a null
                    // minimum simply uses Timeout_S.
                    int maximumActionDuration_S = Math.Max(minimumActionDuration_S ?? 0, settings.Timeout_S);
                    // If the delay wins, the caller gets a synthetic response with State Timeout
                    // for this action id instead of an exception.
                    Task<MultipleActionResponse> delayTask = Task.Delay(TimeSpan.FromSeconds(maximumActionDuration_S)).ContinueWith((task) => new MultipleActionResponse()
                    {
                        Id = actionRequest.Id.ToString(),
                        ProductId = storedProductId,
                        ActionResults = new[] { new ActionResponse() { Id = actionRequest.Id, State = ECommanState.Timeout, ErrorMessage = "Action Timeout" } }
                    });

                    // Whichever task finishes first supplies the result; the other is left running
                    // and its outcome is ignored.
                    Task<MultipleActionResponse> firstTask = await Task.WhenAny(commandResultTask.Task, delayTask);
                    lock (_multipleActionId2MultipleActionResultTasks)
                    {
                        // The awaiter is removed whichever way the wait ended, so a late reply
                        // finds no entry and is discarded.
                        _multipleActionId2MultipleActionResultTasks.Remove(actionRequest.Id);
                    }

                    // WhenAny has already completed firstTask, so Result does not block; only the
                    // first action result is used because one command was sent.
                    return firstTask.Result.ActionResults.First();
                }
                else
                {
                    return new ActionResponse() { Id = actionRequest.Id, State = ECommanState.Failed, ErrorMessage = "Product non licensed" };
                }
            }
            catch (Exception exception)
            {
                _logger.LogError("ActionService : Cannot send action request, error: " + exception.Message);
                return new ActionResponse() { Id = actionRequest.Id, State = ECommanState.Failed, ErrorMessage = "Action execution error, error " + exception.Message };
            }
        }

        /// <summary>
        /// Common helper method that:
        /// 1. Creates an ActionRequest with the provided actionType and data
        /// 2. Sends the request using SendActionRequestAsync
        /// 3. Processes the response to extract and deserialize typed data
        /// 4. Returns a strongly-typed result
        /// </summary>
        private async Task<TActionResult<DataType>> ExecuteAndGetActionData<DataType>(string productId, EActionType actionType, object actionRequestData, int? minimumActionDuration_S = null) where DataType : class
        {
            // Turns an action's reply into TActionResult, applying the action type's data policy
            // to decide whether missing or unreadable data is an error.
            _logger.LogDebug($"Executing action {actionType} for product {productId}");

            TActionResult<DataType> result = new() { ProductId = productId };

            // Unreachable products fail immediately, without using an id or publishing anything.
            if (_collectService.IsProductReachable(productId) == false)
            {
                result.State = ECommanState.Failed;
                result.ErrorMessage = "Product " + productId + " not reachable";
                return result;
            }

            var dataPolicy = actionType.GetActionDataPolicy();

            var actionRequest = new ActionRequest
            {
                Id = GetActionId(),
                Type = actionType,
                Data = actionRequestData
            };

            // Send the action request
            var actionResponse = await SendActionRequestAsync(productId, actionRequest, minimumActionDuration_S);

            // State and error are copied first, so every later early return keeps the product's
            // own outcome unless the data policy overrides it.
            result.State = actionResponse.State;
            result.ErrorMessage = actionResponse.ErrorMessage;

            if (actionResponse.State != ECommanState.Success)
            {
                return result;
            }


            // For actions whose policy is Ignore, success is returned with Data left null even
            // when the product sent data.
            if (dataPolicy == EActionDataPolicy.Ignore)
            {
                return result;
            }

            // Data that did not arrive as a JsonElement counts as absent; it only becomes a
            // failure when the policy is Required, and under any other policy the result stays
            // successful with null Data.
            if (actionResponse.Data is not JsonElement dataElement)
            {
                if (dataPolicy == EActionDataPolicy.Required)
                {
                    result.State = ECommanState.Failed;
                    result.ErrorMessage = "Action returned no compatible data.";
                }
                return result;
            }

            // A deserialization failure is always logged, but it only turns the result into Failed
            // when data is Required.
            var (deserializationSuccess, responseData, error) = dataElement.TryDeserialize<DataType>();
            if (!deserializationSuccess)
            {
                _logger.LogError("ActionService: error parsing response data for product " + productId + ". Error: " + error);
                if (dataPolicy == EActionDataPolicy.Required)
                {
                    result.State = ECommanState.Failed;
                    result.ErrorMessage = "Action error: " + error;
                }
                return result;
            }

            result.Data = responseData;
            return result;
        }

        #endregion

        #region Product Actions

        /// <summary>
        /// Builds a storage key, asks for an upload presigned URL, then lets the product upload its
        /// configuration there through the download action matching request.Type.
        /// </summary>
        public async Task<TActionResult<string>> UploadReferenceConfigurationAsync(UploadReferenceConfigurationInterServiceRequest request)
        {
            _logger.LogDebug("UploadReferenceConfiguration for product " + request.ProductId);

            CommandSetting commandSetting = _settingBL.GetCurrentSetting<CommandSetting>();
            Product storedProduct = _collectService.GetProduct(request.ProductId);
            if (storedProduct == null)
            {
                return TActionResult<string>.GetErrorResponse(request.ProductId, "Product " + request.ProductId + " not found");
            }

            // The key is scoped under the client id and made unique per product by a UTC timestamp
            // with millisecond precision (format yyyyMMddHHmmssfff).
            string objectId = $"{LaunchSettingService.GetClientId()}/reference-configurations/ReferenceConfiguration_{storedProduct.Id}_{DateTime.UtcNow:yyyyMMddHHmmssfff}.bin";
            // When the product has no file-transfer IP address this returns null, so no
            // file-transfer endpoint is given to the presigned URL request.
            string GetfileTransferEndpointURL() => !string.IsNullOrEmpty(storedProduct.FileTransferIPAddress) ? $"http://{storedProduct.FileTransferIPAddress}:{storedProduct.FileTransferPort}" : null;
            PresignedURLGenerationResponse presignedURLGenerationResponse = await _clientManagerInterface.GetPresignedUrlAsync(objectId, EFileSharingOperation.Upload, "application/octet-stream", commandSetting.PresignedUrlTimeout_S, GetfileTransferEndpointURL());
            // A failed URL generation stops here, before any action is sent to the product.
            if (presignedURLGenerationResponse.IsGenerated == false)
            {
                return TActionResult<string>.GetErrorResponse(request.ProductId, "Failed to generate a presigned URL, error: " + presignedURLGenerationResponse.ErrorMessage);
            }

            // Unknown types return an error, but only after a presigned URL has already been
            // requested.
            return request.Type switch
            {
                EReferenceConfigurationType.ConfigurationFile => await UploadReferenceConfigurationFileAsync(storedProduct, objectId, presignedURLGenerationResponse.PresignedURL),
                EReferenceConfigurationType.ConfigurationTemplate => await UploadReferenceConfigurationTemplateAsync(storedProduct, objectId, presignedURLGenerationResponse.PresignedURL),
                _ => TActionResult<string>.GetErrorResponse(request.ProductId, "Unknown reference configuration type"),
            };
        }

        /// <summary>
        /// Sends the presigned URL to the product, then records the uploaded file in the database
        /// and returns the new configuration id as text.
        /// </summary>
        private async Task<TActionResult<string>> UploadReferenceConfigurationFileAsync(Product storedProduct, string objectKey, string presignedURL)
        {
            TActionResult<ConfigurationFileData> result = await ExecuteAndGetActionData<ConfigurationFileData>(
                storedProduct.Id,
                EActionType.ConfigurationFileDownloadAction,
                new ConfigurationFileDownloadRequestData { URL = presignedURL });

            if (result.State != ECommanState.Success)
            {
                return TActionResult<string>.GetErrorResponse(storedProduct.Id, result.ErrorMessage);
            }

            // Extract the response data
            ConfigurationMetadata configFileData = result.Data?.Metadata;
            // Blank hostnames fall back to the serial number; missing compatible codes default to
            // the product's own code, a missing hash to a fresh 32-character hex GUID, and a
            // missing firmware version to an empty string.
            int? configurationId = _referenceConfigurationBL.AddReferenceConfigurationFile(storedProduct.Id,
                                                                                           !string.IsNullOrWhiteSpace(storedProduct.Hostname) ? storedProduct.Hostname : storedProduct.SerialNumber,
                                                                                           storedProduct.Code,
                                                                                           configFileData?.CompatibleProductCodes ?? new List<int> { storedProduct.Code },
                                                                                           objectKey,
                                                                                           configFileData?.Hash ?? Guid.NewGuid().ToString("N"),
                                                                                           configFileData?.FirmwareVersion ?? string.Empty);
            // A null id means the database entry was not stored, even though the file may already
            // be in storage.
            if (configurationId == null)
            {
                return TActionResult<string>.GetErrorResponse(storedProduct.Id, "Failed to store reference configuration entry in the database");
            }

            return new TActionResult<string>()
            {
                ProductId = storedProduct.Id,
                State = ECommanState.Success,
                Data = configurationId.Value.ToString()
            };
        }

        /// <summary>
        /// Same flow as the file upload, except the reply must carry data, whose customizable part
        /// is converted and stored with the template.
        /// </summary>
        private async Task<TActionResult<string>> UploadReferenceConfigurationTemplateAsync(Product storedProduct, string objectKey, string presignedURL)
        {
            TActionResult<ConfigurationTemplateData> result = await ExecuteAndGetActionData<ConfigurationTemplateData>(
                storedProduct.Id,
                EActionType.ConfigurationTemplateDownloadAction,
                new ConfigurationTemplateDownloadRequestData { BaseConfigurationURL = presignedURL });

            if (result.State != ECommanState.Success)
            {
                return TActionResult<string>.GetErrorResponse(storedProduct.Id, result.ErrorMessage);
            }

            // Extract the response data
            if (result.Data == null)
            {
                return TActionResult<string>.GetErrorResponse(storedProduct.Id, "Upload response data is null");
            }

            // Unlike the file path, metadata is used without null fallbacks here, so its fields
            // pass straight into the stored entry.
            CustomizableProductData customizableData = CustomizableModelFactory.CreateCustomizableProductData(result.Data.CustomizableData);
            ConfigurationMetadata configFileData = result.Data.Metadata;

            // Store the reference configuration file in the database and get its ID
            int? configurationId = _referenceConfigurationBL.AddReferenceConfigurationTemplate(storedProduct.Id,
                                                                                               !string.IsNullOrWhiteSpace(storedProduct.Hostname) ? storedProduct.Hostname : storedProduct.SerialNumber,
                                                                                               storedProduct.Code,
                                                                                               configFileData.CompatibleProductCodes,
                                                                                               objectKey,
                                                                                               configFileData.Hash,
                                                                                               configFileData.FirmwareVersion,
                                                                                               customizableData);
            if (configurationId == null)
            {
                return TActionResult<string>.GetErrorResponse(storedProduct.Id, "Failed to store reference configuration entry in the database");
            }

            return new TActionResult<string>()
            {
                ProductId = storedProduct.Id,
                State = ECommanState.Success,
                Data = configurationId.Value.ToString()
            };
        }

        /// <summary>
        /// Asks the product to scan on the named wireless interface and returns the scan items
        /// deserialized from the reply.
        /// </summary>
        public async Task<TActionResult<List<WiFiScanItem>>> GetCurrentWiFiScanDataAsync(GetCurrentWiFiScanDataInterServiceRequest request)
        {
            _logger.LogDebug("GetCurrentWiFiScanData. for product " + request.ProductId + " && wireless interface " + request.WirelessInterfaceName);
            return await ExecuteAndGetActionData<List<WiFiScanItem>>(
                request.ProductId,
                EActionType.WiFiScanAction,
                new WiFiScanRequestData { WirelessInterfaceName = request.WirelessInterfaceName });
        }

        /// <summary>
        /// Starts one LED tracking action per item id concurrently and waits for all; results come
        /// back in the same order as ItemIds.
        /// </summary>
        public async Task<List<TActionResult<object>>> UpdateMultipleLedTrackingStatusesAsync(UpdateMultipleLedTrackingStatusesInterServiceRequest request)
        {
            List<Task<TActionResult<object>>> multipleLedTrackingActionTasks = new();
            foreach (string productId in request.ItemIds)
            {
                // Each action gets its own id from GetActionId, so the concurrent requests wait on
                // separate awaiters.
                Task<TActionResult<object>> task = UpdateLedTrackingStatusAsync(productId, request.IsActive, request.Duration_M);
                multipleLedTrackingActionTasks.Add(task);
            }
            await Task.WhenAll(multipleLedTrackingActionTasks);

            List<TActionResult<object>> ledTrackingResults = new();
            foreach (Task<TActionResult<object>> task in multipleLedTrackingActionTasks)
            {
                ledTrackingResults.Add(task.Result);
            }
            return ledTrackingResults;
        }

        /// <summary>
        /// When no duration is given, the LED tracking duration from the current command settings
        /// is used.
        /// </summary>
        private async Task<TActionResult<object>> UpdateLedTrackingStatusAsync(string productId, bool isActive, int? duration_M)
        {
            _logger.LogDebug($"UpdateLedTrackingStatus. for product {productId} && isActive {isActive}");

            CommandSetting settings = _settingBL.GetCurrentSetting<CommandSetting>();
            return await ExecuteAndGetActionData<object>(
                productId,
                EActionType.LedTrackingAction,
                new LedTrackingRequestData {
                    State = isActive ? EState.Enabled : EState.Disabled,
                    Delay_M = duration_M ?? settings.LEDTrackingDuration_M
                });
        }

        /// <summary>
        /// The ping runs from the source product toward the target address, and the product's reply
        /// text is returned.
        /// </summary>
        public async Task<TActionResult<string>> RunPingTestAsync(RunPingTestInterServiceRequest request)
        {
            _logger.LogDebug("RunPingTest. for product " + request.SourceProductId + " && DestinationIPAddress " + request.TargetIPAddress);
            return await ExecuteAndGetActionData<string>(
                request.SourceProductId,
                EActionType.PingAction,
                new PingRequestData { Host = request.TargetIPAddress });
        }

        /// <summary>
        /// Runs a traceroute from the product to the given host and returns the product's reply
        /// text.
        /// </summary>
        public async Task<TActionResult<string>> RunTracerouteTestAsync(RunTracerouteTestInterServiceRequest request)
        {
            _logger.LogDebug("RunTracerouteTest. for product " + request.ProductId + " && host " + request.Host);
            return await ExecuteAndGetActionData<string>(
                request.ProductId,
                EActionType.TracerouteAction,
                new TracerouteRequestData { Host = request.Host });
        }

        /// <summary>
        /// Optionally starts a bandwidth server on one product, then runs the client on another and
        /// returns only the client result.
        /// </summary>
        public async Task<TActionResult<string>> RunBandwidthTestAsync(RunBandwidthTestInterServiceRequest request)
        {
            _logger.LogDebug($"RunBandwidthTest. for client product {request.ClientProductId} && server product {request.ServerProductId} && serverIPAddress {request.ServerIPAddress}");

            // With Duration_S of 30, the server stays active for 35 s, and the client waits at
            // least 35 s for its own reply.
            int serverActivationDuration_S = request.Duration_S + BANDWIDTH_SERVER_ACTIVATION_MARGING_S;
            if (!string.IsNullOrEmpty(request.ServerProductId))
            {
                // The server action is not awaited, so its result, including failure or timeout,
                // never reaches the caller; it only needs to be running when the client connects.
                _ = ExecuteAndGetActionData<string>(
                    request.ServerProductId,
                    EActionType.BandwidthTestAction,
                    new BandwidthTestRequestData
                    {
                        Mode = EBandwidthTestMode.Server,
                        Protocol = request.Protocol,
                        Delay_S = serverActivationDuration_S,
                        Display_S = request.Display_S
                    },
                    minimumActionDuration_S: serverActivationDuration_S);
                // Only applied when a server product was started; without one, the client is sent
                // at once to the given server address.
                await Task.Delay(BANDWIDTH_SERVER_ACTIVATION_DELAY_MS);
            }

            // The client runs for the requested Duration_S, but its wait uses the longer server
            // window as its minimum so it is not timed out before the test can finish.
            TActionResult<string> result = await ExecuteAndGetActionData<string>(
                request.ClientProductId,
                EActionType.BandwidthTestAction,
                new BandwidthTestRequestData
                {
                    Mode = EBandwidthTestMode.Client,
                    ServerIPAddress = request.ServerIPAddress,
                    Rate_MBS = request.Rate_MBS,
                    Protocol = request.Protocol,
                    Delay_S = request.Duration_S,
                    Display_S = request.Display_S
                },
                minimumActionDuration_S: serverActivationDuration_S);

            return result;
        }

        /// <summary>
        /// Sends the host and code to the product's DNS test and returns the product's reply text.
        /// </summary>
        public async Task<TActionResult<string>> RunDnsTestAsync(RunDnsTestInterServiceRequest request)
        {
            _logger.LogDebug($"RunDnsTest. for product {request.ProductId} && host {request.Host} && code {request.Code}");
            return await ExecuteAndGetActionData<string>(
                request.ProductId,
                EActionType.DnsTestAction,
                new DnsTestRequestData
                {
                    Host = request.Host,
                    Code = request.Code
                });
        }

        /// <summary>
        /// Sends a reboot action to every item id concurrently and returns the results in ItemIds
        /// order once all have completed or timed out.
        /// </summary>
        public async Task<List<TActionResult<object>>> RebootMultipleProductsAsync(MultipleUpdateOperationInterServiceRequest request)
        {
            List<Task<TActionResult<object>>> multipleRebootActionTasks = new();
            foreach (string productId in request.ItemIds)
            {
                Task<TActionResult<object>> task = RebootProductAsync(productId);
                multipleRebootActionTasks.Add(task);
            }
            await Task.WhenAll(multipleRebootActionTasks);

            List<TActionResult<object>> rebootResults = new();
            foreach (Task<TActionResult<object>> task in multipleRebootActionTasks)
            {
                rebootResults.Add(task.Result);
            }
            return rebootResults;
        }

        /// <summary>
        /// Reboot carries no request data, so null is sent as the action's Data.
        /// </summary>
        private async Task<TActionResult<object>> RebootProductAsync(string productId)
        {
            _logger.LogDebug("RebootAsync. for product " + productId);
            return await ExecuteAndGetActionData<object>(
                productId,
                EActionType.Reboot,
                null);
        }

        #endregion

        #region Inter Services Signal

        /// <summary>
        /// Called from Initialize; it registers nothing, so this service takes no inter-service
        /// signals.
        /// </summary>
        public void RegisterInterServiceSignalHandlers()
        {
            // no handlers set for now, keep the function for API consistency
        }

        #endregion

        #endregion
    }
}
