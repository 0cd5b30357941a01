/*
 * Manages scheduled update records for products. It reads them as DTOs, creates batches of typed
 * updates, and retries or deletes existing ones. Each batch method checks the shared inputs once,
 * then runs a per-product or per-id operation and gathers one response per item. CreateUpdate and
 * the retry and delete helpers catch their own exceptions, so one failing item does not stop the
 * rest. Every create except the IP address one goes through the generic CreateUpdate, which
 * refuses a new update when the product already has a conflicting active one and otherwise inserts
 * it through the operational repository. After a batch, HandleUpdateChanges notifies the update
 * service and broadcasts a signal, once per batch rather than once per item.
 */
using Allanor.WaveManager.Data.Models.Updates;
using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;
using Allanor.WaveManager.Communication.Data.InterServiceSignals;
using Allanor.WaveManager.Communication.Services.ClientManagerServices;
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Server.Services.OperationalServiceInterfaces.UpdateServiceInterfaces;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Multiple;
using Allanor.WaveManager.Shared.DTO.Updates;
using Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Data.Models;
using AutoMapper;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System.Text.Json;

namespace Allanor.WaveManager.Server.Services.BusinessLogicServices
{
    /// <summary>
    /// Business logic for Update entities. The base class receives the application context, mapper,
    /// logger and localizer and exposes them as _applicationContext, _mapper, _logger and
    /// _localize. Those four are used throughout without being declared here.
    /// </summary>
    public class UpdateBL(ApplicationContext applicationContext,
                          IMapper mapper,
                          ILogger<UpdateBL> logger,
                          IStringLocalizer<UpdateBL> localize,
                          IOperationalRepository repository,
                          IInterServiceSignalClient interServiceSignalClient,
                          IClientManagerInterface clientManagerInterface,
                          IUpdateServiceInterface updateServiceInterface,
                          CommandSettingBL commandSettingBL,
                          ReferenceConfigurationBL referenceConfigurationBL,
                          FirmwareBL firmwareBL) : BaseWmServerBL(applicationContext, mapper, logger, localize)
    {
        /// <summary>
        /// Only the collaborators the base class does not hold are kept as fields. The three other
        /// business-logic classes are used to look up the current command setting, reference
        /// configurations and firmware.
        /// </summary>
        private readonly IOperationalRepository _repository = repository;
        private readonly IInterServiceSignalClient _interServiceSignalClient = interServiceSignalClient;
        private readonly IClientManagerInterface _clientManagerInterface = clientManagerInterface;
        private readonly IUpdateServiceInterface _updateServiceInterface = updateServiceInterface;
        private readonly CommandSettingBL _commandSettingBL = commandSettingBL;
        private readonly ReferenceConfigurationBL _referenceConfigurationBL = referenceConfigurationBL;
        private readonly FirmwareBL _firmwareBL = firmwareBL;

        /// <summary>
        /// Maps every stored Update, of whatever concrete type, to an UpdateDTO. The Select is
        /// deferred, so the repository query and mapping run only when the caller enumerates.
        /// </summary>
        public IEnumerable<UpdateDTO> GetAllUpdateDTOs()
        {
            return _repository.GetAll<Update>().Select(update => _mapper.Map<UpdateDTO>(update));
        }

        /// <summary>
        /// Looks up a single update by primary key and maps it. No not-found check is made here, so
        /// the caller gets whatever the mapper produces for a missing entity.
        /// </summary>
        public UpdateDTO GetUpdateDTO(int id)
        {
            var update = _repository.GetById<Update>(id);
            return _mapper.Map<UpdateDTO>(update);
        }

        /// <summary>
        /// Returns DTOs only for the ids that GetValidIntIds yields from the request. Ids with no
        /// stored update are simply absent from the result, and nothing signals which ones were
        /// missing.
        /// </summary>
        public IEnumerable<UpdateDTO> GetMultipleUpdateDTOs(MultipleItemRequestDTO multipleUpdateRequestDTO)
        {
            int[] updateIds = multipleUpdateRequestDTO.GetValidIntIds();
            // The filter is a Contains over a local array. An empty id array matches nothing and
            // returns an empty sequence.
            return _repository.Where<Update>(update => updateIds.Contains(update.Id)).Select(update => _mapper.Map<UpdateDTO>(update));
        }

        /// <summary>
        /// Filters on ProductId equality only; updates of every type and status for that product
        /// are returned.
        /// </summary>
        public IEnumerable<UpdateDTO> GetFilteredUpdateDTOs(FilteredUpdateRequestDTO updateRequestDTO)
        {
            return _repository.Where<Update>(update => update.ProductId == updateRequestDTO.ProductId).Select(update => _mapper.Map<UpdateDTO>(update));
        }

        /// <summary>
        /// Shared driver for the batch create methods: it runs the per-product operation once per
        /// id and then raises one change notification.
        /// </summary>
        private CreateMultipleOperationResponseDTO ExecuteMultipleCreateOperations(IEnumerable<string> productIds,
                                                                                   Func<string, CreateOperationResponseDTO> operation)
        {
            // ToArray forces every Select call to run now. Without it the lazy sequence would run
            // the operations only after HandleUpdateChanges had already fired, and would run them
            // again each time the response was enumerated.
            var createOperationResponses = productIds.Select(operation).ToArray();
            // Called even when every operation failed or the id list was empty, so a notification
            // is sent for every batch call that reaches this point.
            HandleUpdateChanges();
            return new CreateMultipleOperationResponseDTO()
            {
                CreateOperationResponses = createOperationResponses
            };
        }

        /// <summary>
        /// Same pattern as the create driver, used by the retry batches. Each operation is run with
        /// alert false so that only this single HandleUpdateChanges is raised.
        /// </summary>
        private UpdateMultipleOperationResponseDTO ExecuteMultipleUpdateOperations(IEnumerable<int> ids,
                                                                                   Func<int, UpdateOperationResponseDTO> operation)
        {
            var updateOperationResponses = ids.Select(operation).ToArray();
            HandleUpdateChanges();
            return new UpdateMultipleOperationResponseDTO()
            {
                UpdateOperationResponses = updateOperationResponses
            };
        }

        /// <summary>
        /// Same pattern for the delete batches. It materialises all results before one
        /// notification.
        /// </summary>
        private DeleteMultipleOperationResponseDTO ExecuteMultipleDeleteOperations(IEnumerable<int> ids,
                                                                                   Func<int, DeleteOperationResponseDTO> operation)
        {
            var deleteOperationResponses = ids.Select(operation).ToArray();
            HandleUpdateChanges();
            return new DeleteMultipleOperationResponseDTO()
            {
                DeleteOperationResponses = deleteOperationResponses
            };
        }

        /// <summary>
        /// Produces a failed response for every product in the batch when a shared precondition
        /// fails before any per-product work starts. Nothing is inserted and HandleUpdateChanges is
        /// not called. ItemId is set to the product id here, whereas responses from CreateUpdate
        /// put the product id in ForItemId and the new update id in ItemId.
        /// </summary>
        private CreateMultipleOperationResponseDTO BuildMultipleErrorResponse(IEnumerable<string> productIds,
                                                                              string errorMessage)
        {
            return new CreateMultipleOperationResponseDTO()
            {
                CreateOperationResponses = productIds.Select(productId => new CreateOperationResponseDTO()
                {
                    ItemId = productId,
                    IsCreated = false,
                    ErrorMessage = errorMessage
                }).ToArray()
            };
        }

        /// <summary>
        /// Creates one configuration file update per product, all pointing at the same reference
        /// configuration.
        /// </summary>
        public CreateMultipleOperationResponseDTO CreateMultipleReferenceConfigurationFileUpdates(SharedConfigurationFileUpdateRequestDTO updateRequestDTO,
                                                                                                   string userName)
        {
            // The reference configuration is resolved once for the whole batch. Its Id and
            // ObjectKey are then copied into the shared update data.
            var referenceConfiguration = _referenceConfigurationBL.GetReferenceConfiguration(updateRequestDTO.Data.ReferenceConfigurationId);
            // `is default(...)` is the not-found test. A missing configuration fails every product
            // with the same localized message.
            if (referenceConfiguration is default(ReferenceConfiguration))
            {
                return BuildMultipleErrorResponse(updateRequestDTO.ProductIds,
                                                  _localize["Cannot create configuration file update, error : Reference configuration not found!"]);
            }
            // A reference configuration of any other type, for example a template, is rejected for
            // the whole batch before any product is checked.
            if (referenceConfiguration.Type != EReferenceConfigurationType.ConfigurationFile)
            {
                return BuildMultipleErrorResponse(updateRequestDTO.ProductIds,
                                                  _localize["Cannot create configuration file update, error : Invalid reference configuration file!"]);
            }

            // One data instance is built and assigned to every created update in the batch, so all
            // of them reference the same object.
            var updateData = new ConfigurationFileUpdateData()
            {
                ReferenceConfigurationId = referenceConfiguration.Id,
                ObjectKey = referenceConfiguration.ObjectKey,
            };

            // Each product then goes through CreateReferenceConfigurationFileUpdate, which adds a
            // per-product conflict check before CreateUpdate.
            return ExecuteMultipleCreateOperations(updateRequestDTO.ProductIds, productId => CreateReferenceConfigurationFileUpdate(productId,
                                                                                                                                   updateData,
                                                                                                                                   updateRequestDTO.PredictedDateTime_Utc,
                                                                                                                                   userName));
        }

        /// <summary>
        /// Creates one firmware update per product from a firmware looked up once. A missing
        /// firmware fails the whole batch.
        /// </summary>
        public CreateMultipleOperationResponseDTO CreateMultipleFirmwareUpdates(SharedFirmwareUpdateRequestDTO updateRequestDTO,
                                                                                string userName)
        {
            var firmware = _firmwareBL.GetFirmware(updateRequestDTO.Data.FirmwareId);
            if (firmware is default(Firmware))
            {
                return BuildMultipleErrorResponse(updateRequestDTO.ProductIds,
                                                  _localize["Cannot create firmware update, error : firmware not found!"]);
            }

            // Only the firmware Id and ObjectKey are carried into the update data. This single
            // instance is shared by every product's update.
            var updateData = new FirmwareUpdateData()
            {
                FirmwareId = firmware.Id,
                ObjectKey = firmware.ObjectKey,
            };

            return ExecuteMultipleCreateOperations(updateRequestDTO.ProductIds, productId => CreateFirmwareUpdate(productId,
                                                                                                                  updateData,
                                                                                                                  updateRequestDTO.PredictedDateTime_Utc,
                                                                                                                  userName));
        }

        /// <summary>
        /// The request data is mapped once to WirelessElementUpdateData. That instance, together
        /// with the same filter list and logical operator, is passed to every product.
        /// </summary>
        public CreateMultipleOperationResponseDTO CreateMultipleFilteredWirelessElementUpdates(SharedFilteredWirelessElementUpdateRequestDTO updateRequestDTO,
                                                                                               string userName)
        {
            var updateData = _mapper.Map<WirelessElementUpdateData>(updateRequestDTO.Data);
            return ExecuteMultipleCreateOperations(updateRequestDTO.ProductIds, productId => CreateWirelessElementUpdate(productId,
                                                                                                                          updateData,
                                                                                                                          updateRequestDTO.Filters,
                                                                                                                          updateRequestDTO.FilterLogicalOperator,
                                                                                                                          updateRequestDTO.PredictedDateTime_Utc,
                                                                                                                          userName));
        }

        /// <summary>
        /// Same shape as the wireless element batch, but for wireless interface data and filter
        /// keys.
        /// </summary>
        public CreateMultipleOperationResponseDTO CreateMultipleFilteredWirelessInterfaceUpdates(SharedFilteredWirelessInterfaceUpdateRequestDTO updateRequestDTO,
                                                                                                 string userName)
        {
            var updateData = _mapper.Map<WirelessInterfaceUpdateData>(updateRequestDTO.Data);
            return ExecuteMultipleCreateOperations(updateRequestDTO.ProductIds, productId => CreateWirelessInterfaceUpdate(productId,
                                                                                                                           updateData,
                                                                                                                           updateRequestDTO.Filters,
                                                                                                                           updateRequestDTO.FilterLogicalOperator,
                                                                                                                           updateRequestDTO.PredictedDateTime_Utc,
                                                                                                                           userName));
        }

        /// <summary>
        /// Unlike the shared-data batches, each product brings its own data. Each value in
        /// ProductId2Datas is mapped separately, while filters, operator and predicted time are
        /// common to all products.
        /// </summary>
        public CreateMultipleOperationResponseDTO CreateMultipleFilteredNetworkInterfaceUpdates(MultipleFilteredNetworkInterfaceUpdateRequestDTO updateRequestDTO,
                                                                                                string userName)
        {
            // The mapping runs inside the lambda and outside CreateUpdate's try block. A mapping
            // exception therefore propagates out of the whole batch, and HandleUpdateChanges is
            // not reached.
            var createOperationResponses = updateRequestDTO.ProductId2Datas.Select(pair =>
            {
                var updateData = _mapper.Map<NetworkInterfaceUpdateData>(pair.Value);
                return CreateNetworkInterfaceUpdate(pair.Key,
                                                    updateData,
                                                    updateRequestDTO.Filters,
                                                    updateRequestDTO.FilterLogicalOperator,
                                                    updateRequestDTO.PredictedDateTime_Utc,
                                                    userName);
            }).ToArray();
            // ToArray above has already run every create, so this single notification follows all
            // inserts.
            HandleUpdateChanges();
            return new CreateMultipleOperationResponseDTO()
            {
                CreateOperationResponses = createOperationResponses
            };
        }

        /// <summary>
        /// Creates web server updates and, for HTTPS-capable modes, first uploads the supplied
        /// certificate so the updates can refer to it by object key.
        /// </summary>
        public async Task<CreateMultipleOperationResponseDTO> CreateMultipleWebServerUpdatesAsync(SharedWebServerUpdateRequestDTO updateRequestDTO,
                                                                                                   MemoryStream? memoryStream,
                                                                                                   string userName)
        {
            try
            {
                // The key is built before the mode is checked. It combines the associated client
                // id, the first product id (or the literal "product" when the list is empty) and a
                // 17-digit UTC timestamp down to milliseconds. One uploaded file therefore serves
                // the whole batch.
                var objectKey = $"{_applicationContext.AssociatedClientId}/https-certificates/HttpsCertificate_{updateRequestDTO.ProductIds.FirstOrDefault() ?? "product"}_{DateTime.UtcNow.ToString("yyyyMMddHHmmssfff")}.pem";
                // The current command setting is read only for its Timeout_S, which bounds the
                // upload call.
                var commandSetting = _commandSettingBL.GetCurrentSetting();
                var updateData = _mapper.Map<WebServerUpdateData>(updateRequestDTO.Data);
                // The upload happens only when the mode is neither None nor OnlyHttp and a stream
                // was supplied. In any other case HttpsCertificateObjectKey keeps whatever the
                // mapper put there.
                if (updateRequestDTO.Data.WebServerMode != EWebServerMode.None
                    && updateRequestDTO.Data.WebServerMode != EWebServerMode.OnlyHttp
                    && memoryStream is not null)
                {
                    // ToArray copies the whole stream buffer into a byte array regardless of the
                    // stream's current position. The content type is fixed as
                    // application/octet-stream.
                    var uploadResponse = await _clientManagerInterface.UploadFileAsync(memoryStream.ToArray(), objectKey, "application/octet-stream", commandSetting.Timeout_S);
                    // A failed upload fails every product with the upload's own error message, and
                    // no update is created.
                    if (!uploadResponse.IsUploaded)
                    {
                        return BuildMultipleErrorResponse(updateRequestDTO.ProductIds, uploadResponse.ErrorMessage);
                    }
                    // The key is set only after a successful upload, so no update ever references
                    // a file that was not uploaded.
                    updateData.HttpsCertificateObjectKey = objectKey;
                }
                return ExecuteMultipleCreateOperations(updateRequestDTO.ProductIds, productId => CreateWebServerUpdate(productId,
                                                                                                                       updateData,
                                                                                                                       updateRequestDTO.PredictedDateTime_Utc,
                                                                                                                       userName));
            }
            catch (Exception ex)
            {
                // Any exception, from the upload or from mapping, becomes a failure for every
                // product. The exception text is concatenated into the localizer key itself.
                return BuildMultipleErrorResponse(updateRequestDTO.ProductIds,
                                                  _localize["Cannot create webserver update, error : " + ex.Message]);
            }
        }

        /// <summary>
        /// Status setting updates carry no payload, so only the product ids, predicted time and
        /// user name are passed through.
        /// </summary>
        public CreateMultipleOperationResponseDTO CreateMultipleStatusSettingUpdates(SharedStatusSettingUpdateRequestDTO updateRequestDTO,
                                                                                     string userName)
        {
            return ExecuteMultipleCreateOperations(updateRequestDTO.ProductIds, productId => CreateStatusSettingUpdate(productId,
                                                                                                                        updateRequestDTO.PredictedDateTime_Utc,
                                                                                                                        userName));
        }

        /// <summary>
        /// System update data is mapped once and shared by every product's update.
        /// </summary>
        public CreateMultipleOperationResponseDTO CreateMultipleSystemUpdates(SharedSystemUpdateRequestDTO updateRequestDTO,
                                                                              string userName)
        {
            var updateData = _mapper.Map<SystemUpdateData>(updateRequestDTO.Data);
            return ExecuteMultipleCreateOperations(updateRequestDTO.ProductIds, productId => CreateSystemUpdate(productId,
                                                                                                                updateData,
                                                                                                                updateRequestDTO.PredictedDateTime_Utc,
                                                                                                                userName));
        }

        /// <summary>
        /// High volume data collection updates use a narrower duplicate rule.
        /// CreateHighVolumeDataCollectionUpdate only blocks when an active update with the same
        /// DataType exists.
        /// </summary>
        public CreateMultipleOperationResponseDTO CreateMultipleHighVolumeDataCollectionUpdates(SharedHighVolumeDataCollectionUpdateRequestDTO updateRequestDTO,
                                                                                                string userName)
        {
            var updateData = _mapper.Map<HighVolumeDataCollectionUpdateData>(updateRequestDTO.Data);
            return ExecuteMultipleCreateOperations(updateRequestDTO.ProductIds, productId => CreateHighVolumeDataCollectionUpdate(productId,
                                                                                                                                  updateData,
                                                                                                                                  updateRequestDTO.PredictedDateTime_Utc,
                                                                                                                                  userName));
        }

        /// <summary>
        /// Every product in the dictionary gets a template update for one reference configuration,
        /// each with its own customization data. The dictionary keys serve as the product ids.
        /// </summary>
        public CreateMultipleOperationResponseDTO CreateMultipleReferenceConfigurationTemplateUpdates(MultipleConfigurationTemplateUpdateRequestDTO updateRequestDTO,
                                                                                                      string userName)
        {
            // Validation mirrors the configuration file batch. A missing configuration, or one
            // whose type is not ConfigurationTemplate, fails every key.
            var referenceConfiguration = _referenceConfigurationBL.GetReferenceConfiguration(updateRequestDTO.ReferenceConfigurationId);
            if (referenceConfiguration is default(ReferenceConfiguration))
            {
                return BuildMultipleErrorResponse(updateRequestDTO.ProductId2CustomizationDatas.Keys,
                                                  _localize["Cannot create configuration template update, error : Reference configuration not found!"]);
            }
            if (referenceConfiguration.Type != EReferenceConfigurationType.ConfigurationTemplate)
            {
                return BuildMultipleErrorResponse(updateRequestDTO.ProductId2CustomizationDatas.Keys,
                                                  _localize["Cannot create configuration template update, error : Invalid reference configuration template!"]);
            }

            // Each product's customization value is mapped inside the loop. A mapping exception
            // here, outside CreateUpdate's try block, aborts the whole batch before
            // HandleUpdateChanges.
            var createOperationResponses = updateRequestDTO.ProductId2CustomizationDatas.Select(pair =>
            {
                // ReferenceConfigurationId is taken from the request rather than from the loaded
                // entity. This is the same value that was just validated.
                var updateData = new ConfigurationTemplateUpdateData()
                {
                    ReferenceConfigurationId = updateRequestDTO.ReferenceConfigurationId,
                    CustomizationData = _mapper.Map<CustomizationUpdateData>(pair.Value),
                };
                return CreateReferenceConfigurationTemplateUpdate(pair.Key,
                                                                  updateData,
                                                                  updateRequestDTO.PredictedDateTime_Utc,
                                                                  userName);
            }).ToArray();
            // One notification after all template updates have been attempted.
            HandleUpdateChanges();
            return new CreateMultipleOperationResponseDTO()
            {
                CreateOperationResponses = createOperationResponses
            };
        }

        /// <summary>
        /// Reset to factory updates have no payload; each product goes through the standard
        /// conflict checks.
        /// </summary>
        public CreateMultipleOperationResponseDTO CreateMultipleResetToFactoryUpdates(MultipleUpdateRequestDTO updateRequestDTO,
                                                                                      string userName)
        {
            return ExecuteMultipleCreateOperations(updateRequestDTO.ProductIds, productId => CreateResetToFactoryUpdate(productId,
                                                                                                                        updateRequestDTO.PredictedDateTime_Utc,
                                                                                                                        userName));
        }

        /// <summary>
        /// Re-queues every update whose status is Scheduled, MustRetry or InError. InProgress
        /// updates are left alone, so an update that is currently running is not re-queued.
        /// </summary>
        public UpdateMultipleOperationResponseDTO RetryAllFailedOrWaitingUpdates()
        {
            var updateIds = GetAllUpdates().Where(u => u.Status == EUpdateStatus.Scheduled
                                                    || u.Status == EUpdateStatus.MustRetry
                                                    || u.Status == EUpdateStatus.InError)
                                           .Select(u => u.Id);

            // alert false suppresses per-item notifications. ExecuteMultipleUpdateOperations then
            // sends a single one for the batch.
            return ExecuteMultipleUpdateOperations(updateIds, id => RetryUpdate(id, false));
        }

        /// <summary>
        /// Single-item retry. With the default alert true, a change notification is sent only when
        /// the retry actually succeeded.
        /// </summary>
        public UpdateOperationResponseDTO RetryUpdate(int id,
                                                      bool alert = true)
        {
            var update = GetUpdate(id);
            // A missing id gives a failed response with the id as ItemId, and no notification is
            // sent.
            if (update is default(Update))
            {
                return new()
                {
                    ItemId = id.ToString(),
                    IsUpdated = false,
                    ErrorMessage = _localize["Update not found!"]
                };
            }
            var updateOperationResponseDTO = RetryUpdate(update);
            if (updateOperationResponseDTO.IsUpdated && alert)
            {
                HandleUpdateChanges();
            }
            return updateOperationResponseDTO;
        }

        /// <summary>
        /// Batch retry by explicit ids. Unknown ids each produce a not-found response, while the
        /// others are retried.
        /// </summary>
        public UpdateMultipleOperationResponseDTO RetryMultipleUpdates(MultipleItemRequestDTO request)
        {
            var ids = request.GetValidIntIds();
            return ExecuteMultipleUpdateOperations(ids, id => RetryUpdate(id, false));
        }

        /// <summary>
        /// Deletes every stored update regardless of status, including ones in progress, with one
        /// notification at the end.
        /// </summary>
        public DeleteMultipleOperationResponseDTO DeleteAllUpdates()
        {
            var updateIds = GetAllUpdates().Select(u => u.Id);
            return ExecuteMultipleDeleteOperations(updateIds, id => DeleteUpdate(id, false));
        }

        /// <summary>
        /// Single-item delete. It follows the same not-found and alert rules as RetryUpdate.
        /// </summary>
        public DeleteOperationResponseDTO DeleteUpdate(int id,
                                                       bool alert = true)
        {
            var update = GetUpdate(id);
            if (update is default(Update))
            {
                return new()
                {
                    ItemId = id.ToString(),
                    IsDeleted = false,
                    ErrorMessage = _localize["Update not found!"]
                };
            }
            var deleteOperationResponseDTO = DeleteUpdate(update);
            if (deleteOperationResponseDTO.IsDeleted && alert)
            {
                HandleUpdateChanges();
            }
            return deleteOperationResponseDTO;
        }

        /// <summary>
        /// Batch delete by explicit ids, with one notification for the batch.
        /// </summary>
        public DeleteMultipleOperationResponseDTO DeleteMultipleUpdates(MultipleItemRequestDTO request)
        {
            var ids = request.GetValidIntIds();
            return ExecuteMultipleDeleteOperations(ids, id => DeleteUpdate(id, false));
        }

        /// <summary>
        /// Firmware updates are not configuration related, so an active configuration file or
        /// template update does not block them. Only another active firmware update for the same
        /// product does.
        /// </summary>
        private CreateOperationResponseDTO CreateFirmwareUpdate(string productId,
                                                                FirmwareUpdateData updateData,
                                                                DateTime? predictedDateTime_Utc,
                                                                string userName)
        {
            return CreateUpdate<FirmwareUpdate>(productId,
                                                predictedDateTime_Utc,
                                                userName,
                                                update =>
                                                {
                                                    update.UpdateType = EUpdateType.FirmwareUpdate;
                                                    update.Data = updateData;
                                                },
                                                false,
                                                "A firmware update is already scheduled for this product.");
        }

        /// <summary>
        /// Configuration file updates pass two gates: IsUnitaryConfigurationUpdateScheduled here,
        /// then CreateUpdate's configuration-related check.
        /// </summary>
        private CreateOperationResponseDTO CreateReferenceConfigurationFileUpdate(string productId,
                                                                                  ConfigurationFileUpdateData updateData,
                                                                                  DateTime? predictedDateTime_Utc,
                                                                                  string userName)
        {
            // Blocks when the product has an active update of any type other than firmware,
            // configuration file or configuration template. This refusal happens before
            // CreateUpdate and is not logged.
            if (IsUnitaryConfigurationUpdateScheduled(productId))
            {
                return new()
                {
                    ForItemId = productId,
                    IsCreated = false,
                    ErrorMessage = "A configuration update is already scheduled for this product."
                };
            }
            // With isConfigurationRelatedUpdate true, an active configuration file update is
            // caught by the general configuration check first. For this type that check returns
            // the "reference configuration update" message before the type-specific message below
            // is ever tested.
            return CreateUpdate<ConfigurationFileUpdate>(productId,
                                                         predictedDateTime_Utc,
                                                         userName,
                                                         update =>
                                                         {
                                                             update.UpdateType = EUpdateType.ConfigurationFileUpdate;
                                                             update.Data = updateData;
                                                         },
                                                         true,
                                                         "A reference configuration file update is already scheduled for this product.");
        }

        /// <summary>
        /// Wireless element updates store the filter list and logical operator on the entity along
        /// with the data. They are blocked by any active configuration update or any active
        /// wireless element update.
        /// </summary>
        private CreateOperationResponseDTO CreateWirelessElementUpdate(string productId,
                                                                       WirelessElementUpdateData updateData,
                                                                       List<TUpdateFilter<EUpdateWirelessElementFilterKey>> filters,
                                                                       EUpdateFilterLogicalOperator filterLogicalOperator,
                                                                       DateTime? predictedDateTime_Utc,
                                                                       string userName)
        {
            return CreateUpdate<WirelessElementUpdate>(productId,
                                                       predictedDateTime_Utc,
                                                       userName,
                                                       update =>
                                                       {
                                                           update.UpdateType = EUpdateType.WirelessElementUpdate;
                                                           update.Filters = filters;
                                                           update.FilterLogicalOperator = filterLogicalOperator;
                                                           update.Data = updateData;
                                                       },
                                                       true,
                                                       "A wireless element update is already scheduled for this product.");
        }

        /// <summary>
        /// Same structure as the wireless element update, for wireless interface data and filters.
        /// </summary>
        private CreateOperationResponseDTO CreateWirelessInterfaceUpdate(string productId,
                                                                         WirelessInterfaceUpdateData updateData,
                                                                         List<TUpdateFilter<EUpdateWirelessInterfaceFilterKey>> filters,
                                                                         EUpdateFilterLogicalOperator filterLogicalOperator,
                                                                         DateTime? predictedDateTime_Utc,
                                                                         string userName)
        {
            return CreateUpdate<WirelessInterfaceUpdate>(productId,
                                                         predictedDateTime_Utc,
                                                         userName,
                                                         update =>
                                                         {
                                                             update.UpdateType = EUpdateType.WirelessInterfaceUpdate;
                                                             update.Filters = filters;
                                                             update.FilterLogicalOperator = filterLogicalOperator;
                                                             update.Data = updateData;
                                                         },
                                                         true,
                                                         "A wireless interface update is already scheduled for this product.");
        }

        /// <summary>
        /// Same structure again, for network interface data and filters. Here the data is the
        /// per-product instance mapped by the caller.
        /// </summary>
        private CreateOperationResponseDTO CreateNetworkInterfaceUpdate(string productId,
                                                                        NetworkInterfaceUpdateData updateData,
                                                                        List<TUpdateFilter<EUpdateNetworkInterfaceFilterKey>> filters,
                                                                        EUpdateFilterLogicalOperator filterLogicalOperator,
                                                                        DateTime? predictedDateTime_Utc,
                                                                        string userName)
        {
            return CreateUpdate<NetworkInterfaceUpdate>(productId,
                                                        predictedDateTime_Utc,
                                                        userName,
                                                        update =>
                                                        {
                                                            update.UpdateType = EUpdateType.NetworkInterfaceUpdate;
                                                            update.Filters = filters;
                                                            update.FilterLogicalOperator = filterLogicalOperator;
                                                            update.Data = updateData;
                                                        },
                                                        true,
                                                        "A network interface update is already scheduled for this product.");
        }

        /// <summary>
        /// The data may or may not contain a certificate object key, depending on whether the
        /// caller uploaded one.
        /// </summary>
        private CreateOperationResponseDTO CreateWebServerUpdate(string productId,
                                                                 WebServerUpdateData updateData,
                                                                 DateTime? predictedDateTime_Utc,
                                                                 string userName)
        {
            return CreateUpdate<WebServerUpdate>(productId,
                                                 predictedDateTime_Utc,
                                                 userName,
                                                 update =>
                                                 {
                                                     update.UpdateType = EUpdateType.WebServerUpdate;
                                                     update.Data = updateData;
                                                 },
                                                 true,
                                                 "A web server update is already scheduled for this product.");
        }

        /// <summary>
        /// Only the update type is set; nothing else beyond the common fields that CreateUpdate
        /// fills in.
        /// </summary>
        private CreateOperationResponseDTO CreateStatusSettingUpdate(string productId,
                                                                     DateTime? predictedDateTimeUtc,
                                                                     string userName)
        {
            return CreateUpdate<StatusSettingUpdate>(productId,
                                                     predictedDateTimeUtc,
                                                     userName,
                                                     update =>
                                                     {
                                                         update.UpdateType = EUpdateType.StatusSettingUpdate;
                                                     },
                                                     true,
                                                     "A status setting update is already scheduled for this product.");
        }

        /// <summary>
        /// A second active system update for the product is refused, as is any create while a
        /// configuration update is active.
        /// </summary>
        private CreateOperationResponseDTO CreateSystemUpdate(string productId,
                                                              SystemUpdateData updateData,
                                                              DateTime? predictedDateTimeUtc,
                                                              string userName)
        {
            return CreateUpdate<SystemUpdate>(productId,
                                              predictedDateTimeUtc,
                                              userName,
                                              update =>
                                              {
                                                  update.UpdateType = EUpdateType.SystemUpdate;
                                                  update.Data = updateData;
                                              },
                                              true,
                                              "A system update is already scheduled for this product.");
        }

        /// <summary>
        /// The extra predicate narrows the duplicate check. An active high volume update with a
        /// different DataType does not block this one, while one with the same DataType does.
        /// </summary>
        private CreateOperationResponseDTO CreateHighVolumeDataCollectionUpdate(string productId,
                                                                                HighVolumeDataCollectionUpdateData updateData,
                                                                                DateTime? predictedDateTimeUtc,
                                                                                string userName)
        {
            return CreateUpdate<HighVolumeDataCollectionUpdate>(productId,
                                                                predictedDateTimeUtc,
                                                                userName,
                                                                update =>
                                                                {
                                                                    update.UpdateType = EUpdateType.HighVolumeDataCollectionUpdate;
                                                                    update.Data = updateData;
                                                                },
                                                                true,
                                                                "A high volume data collection update is already scheduled for this product.",
                                                                existing => existing.Data.DataType == updateData.DataType);
        }

        /// <summary>
        /// Uses the same two-gate check as the configuration file update: first the unitary check,
        /// then the configuration-related check inside CreateUpdate.
        /// </summary>
        private CreateOperationResponseDTO CreateReferenceConfigurationTemplateUpdate(string productId,
                                                                                      ConfigurationTemplateUpdateData updateData,
                                                                                      DateTime? predictedDateTimeUtc,
                                                                                      string userName)
        {
            if (IsUnitaryConfigurationUpdateScheduled(productId))
            {
                return new()
                {
                    ForItemId = productId,
                    IsCreated = false,
                    ErrorMessage = "A configuration update is already scheduled for this product."
                };
            }
            return CreateUpdate<ConfigurationTemplateUpdate>(productId,
                                                             predictedDateTimeUtc,
                                                             userName,
                                                             update =>
                                                             {
                                                                 update.UpdateType = EUpdateType.ConfigurationTemplateUpdate;
                                                                 update.Data = updateData;
                                                             },
                                                             true,
                                                             "A reference configuration template update is already scheduled for this product.");
        }

        /// <summary>
        /// Reset to factory is treated as configuration related, so an active configuration file or
        /// template update blocks it.
        /// </summary>
        private CreateOperationResponseDTO CreateResetToFactoryUpdate(string productId,
                                                                      DateTime? predictedDateTimeUtc,
                                                                      string userName)
        {
            return CreateUpdate<ResetToFactoryUpdate>(productId,
                                                      predictedDateTimeUtc,
                                                      userName,
                                                      update =>
                                                      {
                                                          update.UpdateType = EUpdateType.ResetToFactoryUpdate;
                                                      },
                                                      true,
                                                      "A reset to factory update is already scheduled for this product.");
        }

        /// <summary>
        /// Common create path. In order: an optional configuration conflict check, then a same-type
        /// conflict check, then normalising the schedule time, building the entity, applying the
        /// type-specific setup, and inserting. The first conflict found returns a response with
        /// IsCreated false and inserts nothing.
        /// </summary>
        private CreateOperationResponseDTO CreateUpdate<TUpdate>(string productId,
                                                                 DateTime? predictedDateTimeUtc,
                                                                 string userName,
                                                                 Action<TUpdate> configureUpdate,
                                                                 bool isConfigurationRelatedUpdate,
                                                                 string alreadyScheduledMessage,
                                                                 Func<TUpdate, bool>? isAlreadyScheduled = null)
            where TUpdate : Update, new()
        {
            // ForItemId always holds the requested product id. ItemId is filled only on success,
            // with the new update's id.
            var createOperationResponseDTO = new CreateOperationResponseDTO()
            {
                ForItemId = productId
            };
            try
            {
                // When true, any active configuration file or template update for the product
                // blocks creation, whatever TUpdate is.
                if (isConfigurationRelatedUpdate)
                {
                    var activeConfigurationFileUpdates = GetActiveUpdates<ConfigurationFileUpdate>(productId);
                    var activeConfigurationTemplateUpdates = GetActiveUpdates<ConfigurationTemplateUpdate>(productId);
                    if (activeConfigurationFileUpdates.Any() || activeConfigurationTemplateUpdates.Any())
                    {
                        createOperationResponseDTO.IsCreated = false;
                        createOperationResponseDTO.ErrorMessage = "A reference configuration update is already scheduled for this product.";
                        return createOperationResponseDTO;
                    }
                }

                // Active means Scheduled, InProgress or MustRetry, as defined by GetActiveUpdates.
                // An update in InError does not block a new one.
                var activeUpdates = GetActiveUpdates<TUpdate>(productId);
                // With no predicate, the `?? true` makes any active update of this type a
                // conflict. With a predicate, only matching ones are.
                if (activeUpdates.Any(u => isAlreadyScheduled?.Invoke(u) ?? true))
                {
                    createOperationResponseDTO.IsCreated = false;
                    createOperationResponseDTO.ErrorMessage = alreadyScheduledMessage;
                    return createOperationResponseDTO;
                }

                var now = DateTime.UtcNow;
                // A missing or past time is replaced by now. For example, at 12:00 a request for
                // 11:00 or null schedules for 12:00, and a request for 13:00 schedules for 13:00.
                var predictedExecutionUtc = predictedDateTimeUtc is null || predictedDateTimeUtc < now ? now : predictedDateTimeUtc.Value;
                // NextAttemptExecutionDateTime_Utc starts equal to the predicted time, and
                // AttemptsNumber starts at 0.
                var update = new TUpdate()
                {
                    ProductId = productId,
                    UserName = userName,
                    PredictedDateTime_Utc = predictedExecutionUtc,
                    NextAttemptExecutionDateTime_Utc = predictedExecutionUtc,
                    ExecutionDateTime_Utc = null,
                    IsPostponed = predictedDateTimeUtc > now,
                    AttemptsNumber = 0
                };
                // The type-specific setup runs after the common fields are set, so it could
                // overwrite them. In this class it only sets UpdateType, Data and filters.
                configureUpdate(update);
                // The id is read from the object Insert returns, so it relies on the repository
                // assigning it during insert.
                var createdUpdate = _repository.Insert(update);

                createOperationResponseDTO.ItemId = createdUpdate.Id.ToString();
                createOperationResponseDTO.IsCreated = true;
            }
            catch (Exception ex)
            {
                // Repository or setup failures are logged and returned as a failed response rather
                // than thrown. This keeps the batch going for the remaining products.
                _logger.LogError($"Cannot create update for product {productId}, error {ex.Message}");
                createOperationResponseDTO.IsCreated = false;
                createOperationResponseDTO.ErrorMessage = ex.Message;
            }
            return createOperationResponseDTO;
        }

        /// <summary>
        /// Marks an existing update for re-execution as soon as possible. Next attempt is set to
        /// now, status to MustRetry, and a localized detail text is stored. AttemptsNumber and
        /// PredictedDateTime_Utc are left unchanged.
        /// </summary>
        private UpdateOperationResponseDTO RetryUpdate(Update update)
        {
            var updateOperationResponseDTO = new UpdateOperationResponseDTO();
            try
            {
                // ItemId is set before any state change, so even a failed response identifies the
                // update.
                updateOperationResponseDTO.ItemId = update.Id.ToString();
                update.NextAttemptExecutionDateTime_Utc = DateTime.UtcNow;
                update.Status = EUpdateStatus.MustRetry;
                update.StatusDetails = _localize["Update must be retried"];
                _repository.Update(update);
                updateOperationResponseDTO.IsUpdated = true;
            }
            catch (Exception ex)
            {
                _logger.LogError("Cannot retry the update, error: " + ex.Message);
                updateOperationResponseDTO.IsUpdated = false;
                updateOperationResponseDTO.ErrorMessage = ex.Message;
            }
            return updateOperationResponseDTO;
        }

        /// <summary>
        /// Removes the entity through the repository. Any exception becomes a failed response
        /// carrying the exception message.
        /// </summary>
        private DeleteOperationResponseDTO DeleteUpdate(Update update)
        {
            var deleteOperationResponseDTO = new DeleteOperationResponseDTO();
            try
            {
                deleteOperationResponseDTO.ItemId = update.Id.ToString();
                _repository.Delete(update);
                deleteOperationResponseDTO.IsDeleted = true;
            }
            catch (Exception ex)
            {
                _logger.LogError("Cannot delete the update, error: " + ex.Message);
                deleteOperationResponseDTO.IsDeleted = false;
                deleteOperationResponseDTO.ErrorMessage = ex.Message;
            }
            return deleteOperationResponseDTO;
        }

        private IEnumerable<Update> GetAllUpdates()
        {
            return _repository.GetAll<Update>();
        }

        private Update? GetUpdate(int id)
        {
            return _repository.GetById<Update>(id);
        }

        /// <summary>
        /// Queries one concrete update type for a product, restricted to the three statuses that
        /// count as active: Scheduled, InProgress and MustRetry.
        /// </summary>
        private IEnumerable<TUpdate> GetActiveUpdates<TUpdate>(string productId) where TUpdate : Update
        {
            return _repository.Where<TUpdate>(update => update.ProductId == productId && (update.Status == EUpdateStatus.Scheduled
                                                                                          || update.Status == EUpdateStatus.InProgress
                                                                                          || update.Status == EUpdateStatus.MustRetry));
        }

        /// <summary>
        /// True when the product has any active update whose type is not firmware, configuration
        /// file or configuration template. The active statuses are the same three as
        /// GetActiveUpdates.
        /// </summary>
        private bool IsUnitaryConfigurationUpdateScheduled(string productId)
        {
            return _repository.Any<Update>(update => update.ProductId == productId
                                                    && update.UpdateType != EUpdateType.FirmwareUpdate
                                                    && update.UpdateType != EUpdateType.ConfigurationFileUpdate
                                                    && update.UpdateType != EUpdateType.ConfigurationTemplateUpdate
                                                    && (update.Status == EUpdateStatus.Scheduled
                                                        || update.Status == EUpdateStatus.InProgress
                                                        || update.Status == EUpdateStatus.MustRetry));
        }

        /// <summary>
        /// Public so that other code can raise the same notification. It first hands the
        /// application context to the update service, then sends an UpdateUpdatedInterServiceSignal
        /// to all services.
        /// </summary>
        public void HandleUpdateChanges()
        {
            _updateServiceInterface.HandleUpdateListChanges(_applicationContext);
            // The signal's id and its JSON form are carried in a generic message, tagged with the
            // associated client id.
            UpdateUpdatedInterServiceSignal interServiceSignal = new UpdateUpdatedInterServiceSignal();
            _interServiceSignalClient.SendToAll(new InterServiceSignalMessage()
            {
                Id = interServiceSignal.GetId(),
                Payload = JsonSerializer.Serialize(interServiceSignal),
                AssociatedClientId = _applicationContext.AssociatedClientId
            });
        }

        /// <summary>
        /// Delegates the whole IP address batch to the update service interface. Unlike the other
        /// batch methods, it does not call HandleUpdateChanges here.
        /// </summary>
        public async Task<CreateMultipleOperationResponseDTO> CreateMultipleIPAddressUpdatesAsync(MultipleLocalIPAddressUpdateRequestDTO dto, string userName)
        {
            var response = await _updateServiceInterface.CreateMultipleIPAddressUpdatesAsync(_applicationContext, dto);
            return response;
        }
    }
}
