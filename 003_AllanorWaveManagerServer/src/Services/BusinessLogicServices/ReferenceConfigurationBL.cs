/*
 * Manages reference configurations and their template subtype, backed by a relational repository
 * and remote object storage. Reads map entities to DTOs and fill in product model names from the
 * catalog. Imports validate the uploaded bytes, store the binary remotely and then insert a
 * database row. Exports either presign the stored file directly or, for templates, rebuild a
 * compressed archive in a temporary object. Every create, update or delete path ends by
 * broadcasting a change signal to other services for the caller's client, either directly or
 * through HandleReferenceConfigurationChanges.
 */
using Allanor.WaveManager.Communication.Data.FileSharing;
using Allanor.WaveManager.Communication.Data.InterServiceRequests;
using Allanor.WaveManager.Communication.Data.InterServiceSignals;
using Allanor.WaveManager.Communication.Services.ClientManagerServices;
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Models.CustomizableData;
using Allanor.WaveManager.Data.Models.Updates;
using Allanor.WaveManager.Data.Operational.Actions;
using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Data.Services.DataAccessServices.DbContexts;
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;
using Allanor.WaveManager.Server.Services.OperationalServiceInterfaces.ActionServiceInterfaces;
using Allanor.WaveManager.Server.Services.OperationalServiceInterfaces.DeploymentServiceInterfaces;
using Allanor.WaveManager.Server.Services.Tools;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Files;
using Allanor.WaveManager.Shared.DTO.Multiple;
using Allanor.WaveManager.Shared.DTO.ReferenceConfigurations;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.Tools;
using AutoMapper;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using System.Text.Json;

namespace Allanor.WaveManager.Server.Services.BusinessLogicServices;

/// <summary>
/// Business logic for reference configurations, layered on the base server BL that supplies
/// _applicationContext, _mapper, _logger and _localize to every method below.
/// </summary>
public class ReferenceConfigurationBL : BaseWmServerBL
{
    /// <summary>
    /// Source of all entities read or written here. ReferenceConfigurationTemplate rows are reached
    /// through the same integer ids as ReferenceConfiguration, since templates are inserted through
    /// the ReferenceConfiguration-typed Insert.
    /// </summary>
    private readonly IOperationalRepository _repository;
    /// <summary>
    /// Broadcasts change signals to every listening service; used only by
    /// HandleReferenceConfigurationChanges.
    /// </summary>
    private readonly IInterServiceSignalClient _interServiceSignalClient;
    private readonly IClientManagerInterface _clientManagerInterface;
    private readonly IActionServiceInterface _actionServiceInterface;
    /// <summary>
    /// Supplies the current CommandSetting, whose PresignedUrlTimeout_S and Timeout_S bound the
    /// storage calls.
    /// </summary>
    private readonly CommandSettingBL _commandSettingBL;
    /// <summary>
    /// Resolves a product code to a catalog entry whose Model names the product in DTOs.
    /// </summary>
    private readonly CatalogBL _catalogBL;
    /// <summary>
    /// Called only when a template edit marks group assignments as drifted.
    /// </summary>
    private readonly IDeploymentServiceInterface _deploymentServiceInterface;

    public ReferenceConfigurationBL(
        ApplicationContext applicationContext,
        IMapper mapper,
        ILogger<ReferenceConfigurationBL> logger,
        IStringLocalizer<ReferenceConfigurationBL> localize,
        IOperationalRepository repository,
        IInterServiceSignalClient interServiceSignalClient,
        IClientManagerInterface clientManagerInterface,
        IActionServiceInterface actionServiceInterface,
        CommandSettingBL commandSettingBL,
        CatalogBL catalogBL,
        IDeploymentServiceInterface deploymentServiceInterface) : base(applicationContext, mapper, logger, localize)
    {
        _repository = repository;
        _interServiceSignalClient = interServiceSignalClient;
        _clientManagerInterface = clientManagerInterface;
        _actionServiceInterface = actionServiceInterface;
        _commandSettingBL = commandSettingBL;
        _catalogBL = catalogBL;
        _deploymentServiceInterface = deploymentServiceInterface;
    }

    /// <summary>
    /// Maps every stored reference configuration, templates included, through the same
    /// catalog-enriching mapper.
    /// </summary>
    public IEnumerable<ReferenceConfigurationDTO> GetAllReferenceConfigurationDTOs()
    {
        return _repository.GetAll<ReferenceConfiguration>()
            .Select(GetMappedReferenceConfigurationDTO);
    }

    /// <summary>
    /// Returns null rather than an error DTO when the id is unknown, so callers must test for null.
    /// </summary>
    public ReferenceConfigurationDTO? GetReferenceConfigurationDTO(int id)
    {
        ReferenceConfiguration? referenceConfiguration = _repository.GetById<ReferenceConfiguration>(id);
        if (referenceConfiguration == null)
        {
            return null;
        }

        return GetMappedReferenceConfigurationDTO(referenceConfiguration);
    }

    /// <summary>
    /// The ids pass through a HashSet, so duplicate ids yield one DTO and unknown ids yield none.
    /// Output order follows the repository, not the request.
    /// </summary>
    public IEnumerable<ReferenceConfigurationDTO> GetMultipleReferenceConfigurationDTOs(MultipleItemRequestDTO request)
    {
        HashSet<int> ids = request.GetValidIntIds().ToHashSet();
        return _repository.Where<ReferenceConfiguration>(rc => ids.Contains(rc.Id))
            .Select(GetMappedReferenceConfigurationDTO);
    }

    /// <summary>
    /// Runs AutoMapper first, then overwrites the two model fields that come from the catalog
    /// rather than the entity.
    /// </summary>
    private ReferenceConfigurationDTO GetMappedReferenceConfigurationDTO(ReferenceConfiguration? referenceConfiguration)
    {
        ReferenceConfigurationDTO result = _mapper.Map<ReferenceConfigurationDTO>(referenceConfiguration);
        // An unknown product code gives an empty ProductModel instead of throwing.
        result.ProductModel = _catalogBL.GetCatalog(referenceConfiguration!.ProductCode)?.Model ?? string.Empty;
        // The list stays index-aligned with CompatibleProductCodes. For example, codes [12, 99]
        // where 99 is not in the catalog give [model of 12, ""].
        result.CompatibleProductModels = referenceConfiguration.CompatibleProductCodes
            .Select(c => _catalogBL.GetCatalog(c)?.Model ?? string.Empty).ToList();
        return result;
    }

    /// <summary>
    /// For a plain configuration file, the stored object is presigned for direct download. Any
    /// other type is sent to the template export, which looks up the same id as a
    /// ReferenceConfigurationTemplate.
    /// </summary>
    public async Task<FileExportResponseDTO> ExportReferenceConfigurationFileAsync(int id)
    {
        ReferenceConfiguration? referenceConfiguration = _repository.GetById<ReferenceConfiguration>(id);
        if (referenceConfiguration == null)
        {
            return FileExportResponseDTO.GetErrorResponse(id, "Reference configuration not found!");
        }

        // Read once here and passed to the template path, so both branches use the same presigned
        // URL timeout.
        CommandSetting currentSetting = _commandSettingBL.GetCurrentSetting();
        if (referenceConfiguration.Type == EReferenceConfigurationType.ConfigurationFile)
        {
            PresignedURLGenerationResponse presignedURLGenerationResponse = await _clientManagerInterface.GetPresignedUrlAsync(
                referenceConfiguration.ObjectKey,
                EFileSharingOperation.Download,
                "application/octet-stream",
                currentSetting.PresignedUrlTimeout_S,
                _applicationContext.RequestOrigin);

            // IsAvailable mirrors whether the URL was generated; a storage failure surfaces
            // through ErrorMessage rather than an exception.
            return new FileExportResponseDTO
            {
                Id = id,
                IsAvailable = presignedURLGenerationResponse.IsGenerated,
                PresignedUrl = presignedURLGenerationResponse.PresignedURL,
                ErrorMessage = presignedURLGenerationResponse.ErrorMessage
            };
        }

        return await ExportReferenceConfigurationTemplateFileAsync(id, currentSetting);
    }

    /// <summary>
    /// Turns a stored template into a downloadable archive in four steps: download the base binary,
    /// wrap it with metadata and customizable data, upload the compressed result as a temporary
    /// object, then presign it. Each failure before the presign step returns an error DTO, and the
    /// database row is written only after the upload succeeds.
    /// </summary>
    public async Task<FileExportResponseDTO> ExportReferenceConfigurationTemplateFileAsync(int id, CommandSetting currentCommandSetting)
    {
        ReferenceConfigurationTemplate? referenceConfigurationTemplate =
            _repository.GetById<ReferenceConfigurationTemplate>(id);
        if (referenceConfigurationTemplate == null)
        {
            return FileExportResponseDTO.GetErrorResponse(id, "Reference configuration template not found!");
        }

        // The download timeout is the shared presigned URL expiration constant, not the
        // per-command setting.
        FileDownloadResponse fileDownloadResponse = await _clientManagerInterface.DownloadFileAsync(
            referenceConfigurationTemplate.ObjectKey,
            "application/octet-stream",
            ReferenceConfigurationTools.REFERENCE_CONFIGURATION_PRESIGNED_URL_EXPIRATION_S);
        // A reported success with null data is still treated as a failed download.
        if (!fileDownloadResponse.IsDownloaded || fileDownloadResponse.Data == null)
        {
            return FileExportResponseDTO.GetErrorResponse(id, "Failed to download base configuration!");
        }

        // Packs the same three parts that ImportReferenceConfigurationTemplateAsync unpacks: the
        // base binary, metadata as JSON, and customizable data as JSON.
        ReferenceConfigurationTemplateArchive archive = new()
        {
            BaseConfiguration = fileDownloadResponse.Data,
            Metadata = JsonSerializer.Serialize(new ReferenceConfigurationMetaData
            {
                Version = referenceConfigurationTemplate.Version,
                Hash = referenceConfigurationTemplate.Hash,
                ProductCode = referenceConfigurationTemplate.ProductCode,
                FirmwareVersion = referenceConfigurationTemplate.FirmwareVersion,
                CompatibleProductCodes = referenceConfigurationTemplate.CompatibleProductCodes
            }),
            CustomizableData = JsonSerializer.Serialize(referenceConfigurationTemplate.CustomizableData)
        };

        byte[] fileContent = ReferenceConfigurationTools.CreateAndGetCompressedReferenceConfigurationTemplateArchive(archive);
        // A single timestamp is used for both the object key and the expiry. The key has
        // one-second precision, so the template id keeps exports of different templates made
        // within one second apart.
        DateTime now = DateTime.UtcNow;
        // The key sits under the client's tmp-files prefix and carries the product id, template id
        // and timestamp. The expiry is the creation time plus
        // REFERENCE_CONFIGURATION_TEMPLATE_TMP_FILE_EXPIRATION_M minutes.
        TemporaryFile temporaryFile = new()
        {
            Type = ETemporaryFileType.ReferenceConfigurationTemplate,
            ObjectKey =
                $"{_applicationContext.AssociatedClientId}/tmp-files/ReferenceConfigurationTemplate_{referenceConfigurationTemplate.ProductId}_{id}_{now:yyyyMMddHHmmss}.zip",
            CreationDateTime_Utc = now,
            ExpirationDateTime_Utc =
                now.AddMinutes(ReferenceConfigurationTools.REFERENCE_CONFIGURATION_TEMPLATE_TMP_FILE_EXPIRATION_M)
        };

        FileUploadResponse fileUploadResponse = await _clientManagerInterface.UploadFileAsync(
            fileContent,
            temporaryFile.ObjectKey,
            "application/octet-stream",
            ReferenceConfigurationTools.REFERENCE_CONFIGURATION_PRESIGNED_URL_EXPIRATION_S);
        if (!fileUploadResponse.IsUploaded)
        {
            return FileExportResponseDTO.GetErrorResponse(id, "Failed to upload temporary reference configuration template!");
        }

        // The TemporaryFile row records the uploaded object and its expiration time; it is
        // inserted only after the upload succeeds, so a failed upload leaves no row behind.
        _repository.Insert(temporaryFile);

        // The returned link points at the temporary archive, not at the template's own ObjectKey.
        PresignedURLGenerationResponse presignedURLGenerationResponse = await _clientManagerInterface.GetPresignedUrlAsync(
            temporaryFile.ObjectKey,
            EFileSharingOperation.Download,
            "application/octet-stream",
            currentCommandSetting.PresignedUrlTimeout_S,
            _applicationContext.RequestOrigin);

        return new FileExportResponseDTO
        {
            Id = id,
            IsAvailable = presignedURLGenerationResponse.IsGenerated,
            PresignedUrl = presignedURLGenerationResponse.PresignedURL,
            ErrorMessage = presignedURLGenerationResponse.ErrorMessage
        };
    }

    /// <summary>
    /// Exports for all valid ids run concurrently. Task.WhenAll returns results in the same order
    /// as the ids, and each failure is an error DTO, not an exception.
    /// </summary>
    public async Task<IEnumerable<FileExportResponseDTO>> ExportMultipleReferenceConfigurationFilesAsync(MultipleItemRequestDTO multipleReferenceConfigurationRequestDTO)
    {
        Task<FileExportResponseDTO>[] exportTasks = multipleReferenceConfigurationRequestDTO
            .GetValidIntIds().Select(ExportReferenceConfigurationFileAsync).ToArray();
        return await Task.WhenAll(exportTasks);
    }

    /// <summary>
    /// Shared final step of both import paths: insert the row, then broadcast a change signal. Any
    /// exception, including one raised while signalling, is logged and becomes an error response
    /// keyed by ProductId.
    /// </summary>
    private CreateOperationResponseDTO AddReferenceConfiguration(ReferenceConfiguration referenceConfiguration)
    {
        try
        {
            // The id of the returned entity becomes ItemId, so the insert is expected to assign
            // it.
            ReferenceConfiguration newReferenceConfiguration = _repository.Insert(referenceConfiguration);
            HandleReferenceConfigurationChanges();
            return new CreateOperationResponseDTO
            {
                ForItemId = referenceConfiguration.ProductId,
                ItemId = newReferenceConfiguration.Id.ToString(),
                IsCreated = true
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"Failed to add reference configuration for product {referenceConfiguration.ProductId}");
            return CreateOperationResponseDTO.GetErrorResponse(referenceConfiguration.ProductId,
                $"Internal error {ex.Message}");
        }
    }

    /// <summary>
    /// Entry point for uploaded files. It rejects a null or empty stream, builds one storage key,
    /// then dispatches on request.Type. Any exception from either import path is caught here and
    /// reported with request.Name.
    /// </summary>
    public async Task<CreateOperationResponseDTO> ImportReferenceConfigurationAsync(MemoryStream? memoryStream, ReferenceConfigurationImportRequestDTO request)
    {
        try
        {
            byte[]? fileContent = memoryStream?.ToArray();
            if (fileContent == null || fileContent.Length == 0)
            {
                return CreateOperationResponseDTO.GetErrorResponse(request.Name, "Invalid reference configuration file");
            }

            // The key uses millisecond precision and a fixed "Imported" segment under the client's
            // reference-configurations prefix. Both import paths store their binary under this
            // exact key.
            string objectKey = $"{_applicationContext.AssociatedClientId}/reference-configurations/ReferenceConfiguration_{"Imported"}_{DateTime.UtcNow:yyyyMMddHHmmssfff}.bin";
            CommandSetting currentCommandSetting = _commandSettingBL.GetCurrentSetting();
            // Unrecognised enum values return an error before anything is uploaded.
            switch (request.Type)
            {
                case EReferenceConfigurationType.ConfigurationFile:
                    return await ImportReferenceConfigurationFileAsync(fileContent, request, currentCommandSetting, objectKey);
                case EReferenceConfigurationType.ConfigurationTemplate:
                    return await ImportReferenceConfigurationTemplateAsync(fileContent, request, currentCommandSetting,
                        objectKey);
                default:
                    return CreateOperationResponseDTO.GetErrorResponse(request.Name, "Unknown reference configuration type");
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"Failed to import reference configuration for {request.Name}");
            return CreateOperationResponseDTO.GetErrorResponse(request.Name, "Internal error " + ex.Message);
        }
    }

    /// <summary>
    /// A configuration file carries its own metadata. The method extracts it, uploads the raw bytes
    /// unchanged, then inserts a ReferenceConfiguration with no ProductId.
    /// </summary>
    public async Task<CreateOperationResponseDTO> ImportReferenceConfigurationFileAsync(byte[] fileContent,
        ReferenceConfigurationImportRequestDTO request, CommandSetting currentCommandSetting, string objectKey)
    {
        ReferenceConfigurationMetaData? metaDataContained = ReferenceConfigurationTools.ExtractReferenceConfigurationFileMetadata(fileContent);
        // Accepted only when metadata is present, the product code is non-zero, at least one
        // compatible product code is listed, and the firmware version is not blank.
        if (metaDataContained == null || metaDataContained.ProductCode == 0 || !metaDataContained.CompatibleProductCodes.Any() ||
            string.IsNullOrWhiteSpace(metaDataContained.FirmwareVersion))
        {
            return CreateOperationResponseDTO.GetErrorResponse(request.Name, "Invalid reference configuration file");
        }

        // The upload is bounded by the general command Timeout_S, unlike template uploads, which
        // use the presigned URL expiration constant.
        FileUploadResponse fileUploadResponse = await _clientManagerInterface.UploadFileAsync(fileContent, objectKey,
            "application/octet-stream", currentCommandSetting.Timeout_S);
        if (!fileUploadResponse.IsUploaded)
        {
            return CreateOperationResponseDTO.GetErrorResponse(request.Name,
                $"Failed to upload configuration file, error {fileUploadResponse.ErrorMessage}");
        }

        // The hash is a fresh GUID in "N" form (32 hex digits), so re-importing identical bytes
        // still gives a different Hash. The version is not set here.
        return AddReferenceConfiguration(new ReferenceConfiguration
        {
            CreationDateTime_Utc = DateTime.UtcNow,
            ProductId = null,
            Name = request.Name,
            Description = request.Description,
            Type = request.Type,
            Hash = Guid.NewGuid().ToString("N"),
            FirmwareVersion = metaDataContained.FirmwareVersion,
            ProductCode = metaDataContained.ProductCode,
            CompatibleProductCodes = metaDataContained.CompatibleProductCodes,
            ObjectKey = objectKey
        });
    }

    /// <summary>
    /// A template file is a compressed archive. Only its base configuration goes to storage;
    /// metadata and customizable data are stored on the database row instead.
    /// </summary>
    public async Task<CreateOperationResponseDTO> ImportReferenceConfigurationTemplateAsync(byte[] fileContent,
        ReferenceConfigurationImportRequestDTO request, CommandSetting currentCommandSetting, string objectKey)
    {
        ReferenceConfigurationTemplateArchive? archive = ReferenceConfigurationTools.ExtractCompressedReferenceConfigurationTemplateArchive(fileContent);
        // Rejects an unreadable archive, a missing or empty base binary, or blank metadata text.
        // Customizable data is only checked by the deserialization below.
        if (archive == null || archive.BaseConfiguration == null || archive.BaseConfiguration.Length == 0 || string.IsNullOrWhiteSpace(archive.Metadata))
        {
            return CreateOperationResponseDTO.GetErrorResponse(request.Name, "Invalid reference configuration template");
        }

        (bool isMetataValid, ReferenceConfigurationMetaData? metaDataContained, string metaDataError) = archive.Metadata.TryDeserialize<ReferenceConfigurationMetaData>();
        if (!isMetataValid)
        {
            return CreateOperationResponseDTO.GetErrorResponse(request.Name, "Invalid reference configuration metadata");
        }

        (bool isCustomizableDataValid, CustomizableProductData? customizableProductData, string customizableDataError) = archive.CustomizableData.TryDeserialize<CustomizableProductData>();
        if (!isCustomizableDataValid)
        {
            return CreateOperationResponseDTO.GetErrorResponse(request.Name, "Invalid customizable data");
        }

        // The blob is stored under the same key that ImportReferenceConfigurationAsync built for
        // the whole upload.
        FileUploadResponse fileUploadResponse = await _clientManagerInterface.UploadFileAsync(archive.BaseConfiguration, objectKey,
            "application/octet-stream", ReferenceConfigurationTools.REFERENCE_CONFIGURATION_PRESIGNED_URL_EXPIRATION_S);
        if (!fileUploadResponse.IsUploaded)
        {
            return CreateOperationResponseDTO.GetErrorResponse(request.Name,
                $"Failed to upload base configuration, error {fileUploadResponse.ErrorMessage}");
        }

        // Unlike a file import, Version and Hash come from the archive metadata, so a template
        // re-imported from an export keeps its version and hash.
        return AddReferenceConfiguration(new ReferenceConfigurationTemplate
        {
            CreationDateTime_Utc = DateTime.UtcNow,
            ProductId = null,
            Name = request.Name,
            Description = request.Description,
            Type = request.Type,
            Version = metaDataContained!.Version,
            Hash = metaDataContained.Hash,
            FirmwareVersion = metaDataContained.FirmwareVersion,
            ProductCode = metaDataContained.ProductCode,
            CompatibleProductCodes = metaDataContained.CompatibleProductCodes,
            ObjectKey = objectKey,
            CustomizableData = customizableProductData
        });
    }

    /// <summary>
    /// Delegates creation to the action service using the caller's application context. On Success,
    /// the action's Data is the new item id; otherwise its error message is returned. This method
    /// sends no change signal itself.
    /// </summary>
    public async Task<CreateOperationResponseDTO> CreateProductReferenceConfigurationAsync(string productId, EReferenceConfigurationType referenceConfigurationType)
    {
        TActionResult<string> uploadUpdateReferenceConfigurationActionResult = await _actionServiceInterface.UploadReferenceConfigurationAsync(_applicationContext,
            new UploadReferenceConfigurationInterServiceRequest
            {
                Type = referenceConfigurationType,
                ProductId = productId
            });
        bool success = uploadUpdateReferenceConfigurationActionResult.State == ECommanState.Success;
        return new CreateOperationResponseDTO
        {
            ForItemId = productId,
            IsCreated = success,
            ItemId = success ? uploadUpdateReferenceConfigurationActionResult.Data : null,
            ErrorMessage = success ? null : uploadUpdateReferenceConfigurationActionResult.ErrorMessage
        };
    }

    /// <summary>
    /// Creations for all product ids run concurrently, and one change signal is sent after all of
    /// them finish, whether or not any succeeded.
    /// </summary>
    public async Task<CreateMultipleOperationResponseDTO> CreateMultipleProductReferenceConfigurationsAsync(string[] productIds, EReferenceConfigurationType referenceConfigurationType)
    {
        var createTasks = productIds.Select(async productId => await CreateProductReferenceConfigurationAsync(productId, referenceConfigurationType)).ToArray();
        CreateOperationResponseDTO[] createOperationResponses = await Task.WhenAll(createTasks);
        HandleReferenceConfigurationChanges();
        return new CreateMultipleOperationResponseDTO
        {
            CreateOperationResponses = createOperationResponses
        };
    }

    /// <summary>
    /// Changes only the name and description and bumps the minor version. Any exception, including
    /// one from parsing an invalid stored version string, is logged and returned as a failed
    /// update.
    /// </summary>
    public UpdateOperationResponseDTO UpdateReferenceConfigurationInfo(ReferenceConfigurationInfoUpdateRequestDTO request)
    {
        try
        {
            ReferenceConfiguration? referenceConfiguration = _repository.GetById<ReferenceConfiguration>(request.Id);
            if (referenceConfiguration == null)
            {
                return new UpdateOperationResponseDTO
                {
                    ItemId = request.Id.ToString(),
                    IsUpdated = false,
                    ErrorMessage = _localize["Reference configuration not found!"]
                };
            }

            referenceConfiguration.Name = request.Name;
            referenceConfiguration.Description = request.Description;

            // Bump minor version
            Version currentVersion = new(referenceConfiguration.Version);
            // Keeps only the major and minor parts: "1.4" becomes "1.5", and "1.4.2" also becomes
            // "1.5".
            Version newVersion = new(currentVersion.Major, currentVersion.Minor + 1);
            referenceConfiguration.Version = newVersion.ToString();

            _repository.Update(referenceConfiguration);

            HandleReferenceConfigurationChanges();

            return new UpdateOperationResponseDTO
            {
                ItemId = request.Id.ToString(),
                IsUpdated = true
            };
        }
        catch (Exception ex)
        {
            _logger.LogError($"Failed to update reference configuration information for Id {request.Id}, error : {ex.Message}");
            return new UpdateOperationResponseDTO
            {
                ItemId = request.Id.ToString(),
                IsUpdated = false,
                ErrorMessage = ex.Message
            };
        }
    }

    /// <summary>
    /// Replaces a template's customizable data and bumps its major version. It then marks as
    /// Drifted every group assignment whose customized hash no longer matches its last deployment,
    /// and cancels that assignment's pending updates. All of these writes are committed in one
    /// atomic operation.
    /// </summary>
    public UpdateOperationResponseDTO UpdateReferenceConfigurationTemplateCustomizableData(ReferenceConfigurationTemplateCustomizableDataUpdateRequestDTO request)
    {
        try
        {
            ReferenceConfigurationTemplate? referenceConfigurationTemplate =
                _repository.GetById<ReferenceConfigurationTemplate>(request.Id);
            if (referenceConfigurationTemplate == null)
            {
                return new UpdateOperationResponseDTO
                {
                    ItemId = request.Id.ToString(),
                    IsUpdated = false,
                    ErrorMessage = _localize["Reference configuration template not found!"]
                };
            }

            // Maps the incoming DTO to the entity type, replacing the previous customizable data
            // entirely.
            referenceConfigurationTemplate.CustomizableData =
                _mapper.Map<CustomizableProductData>(request.CustomizableData);

            // Bump major version
            Version currentVersion = new(referenceConfigurationTemplate.Version);
            // The minor part is kept, not reset: "1.4" becomes "2.4".
            referenceConfigurationTemplate.Version = new Version(currentVersion.Major + 1, currentVersion.Minor).ToString();

            // Each delegate runs against the shared DbContext inside PerformAtomicOperations, so
            // the entity changes made below are not saved until that call.
            List<Action<WmDbContext>> partialActions = new()
            {
                dbContext => _repository.PerformAtomicUpdatePart(dbContext, referenceConfigurationTemplate)
            };

            List<GroupAssignment> assignmentsToUpdate = new();
            // Only groups linked to this template id can have assignments affected by the change.
            List<Group> affectedGroups = _repository.Where<Group>(g => g.ReferenceConfigurationTemplateId == request.Id);
            if (affectedGroups.Any())
            {
                HashSet<int> affectedGroupIds = affectedGroups.Select(g => g.Id).ToHashSet();
                List<GroupAssignment> assignmentsOfGroup =
                    _repository.Where<GroupAssignment>(ga => affectedGroupIds.Contains(ga.GroupId));
                if (assignmentsOfGroup.Any())
                {
                    // The hash combines the template hash, the new customizable data and the
                    // assignment's own customization. Any difference from
                    // LastDeployedCustomizedConfigurationHash marks drift, even when only one side
                    // changed.
                    foreach (GroupAssignment assignment in assignmentsOfGroup)
                    {
                        // Check if the custom data has changed from those of last deployment
                        string computedCustomizedHash = HashTools.ComputeCustomizedTemplateHash(
                            referenceConfigurationTemplate.Hash,
                            JsonSerializer.Serialize(referenceConfigurationTemplate.CustomizableData),
                            JsonSerializer.Serialize(assignment.CustomizationData));
                        if (computedCustomizedHash != assignment.LastDeployedCustomizedConfigurationHash)
                        {
                            // Custom values have changed
                            assignment.DeploymentState = EDeploymentState.Drifted;
                            assignmentsToUpdate.Add(assignment);
                        }
                    }

                    if (assignmentsToUpdate.Any())
                    {
                        // Cancel active updates on affected assignments (Idle or InProgress)
                        var updatedAssignmentIds = assignmentsToUpdate.Select(a => a.Id).ToHashSet();
                        // Only updates in Scheduled or InProgress status on drifted assignments
                        // are cancelled; updates in other states keep their status.
                        var updatesToCancel = _repository.Where<ConfigurationTemplateUpdate>(u =>
                            updatedAssignmentIds.Contains(u.GroupAssignmentId) &&
                            (u.Status == EUpdateStatus.Scheduled || u.Status == EUpdateStatus.InProgress));
                        foreach (var cancelUpdate in updatesToCancel)
                        {
                            cancelUpdate.Status = EUpdateStatus.Cancelled;
                            cancelUpdate.StatusDetails = $"Superseded by template v{referenceConfigurationTemplate.Version}";
                        }

                        // The range update is skipped when no update matched, so no empty batch is
                        // added to the transaction.
                        if (updatesToCancel.Any())
                        {
                            partialActions.Add(dbContext => _repository.PerformAtomicRangeUpdatePart(dbContext, updatesToCancel));
                        }

                        partialActions.Add(dbContext => _repository.PerformAtomicRangeUpdatePart(dbContext, assignmentsToUpdate));
                    }
                }
            }

            // A false result means none of the collected changes were saved, so no signals are
            // sent for them.
            bool success = _repository.PerformAtomicOperations(partialActions);
            if (!success)
            {
                return new UpdateOperationResponseDTO
                {
                    ItemId = request.Id.ToString(),
                    IsUpdated = false,
                    ErrorMessage = _localize["Failed to update reference configuration template"]
                };
            }

            // Deployment handling and the group signal run only when at least one assignment was
            // marked Drifted.
            HandleReferenceConfigurationChanges(assignmentsToUpdate.Any());

            return new UpdateOperationResponseDTO
            {
                ItemId = request.Id.ToString(),
                IsUpdated = true
            };
        }
        catch (Exception ex)
        {
            _logger.LogError($"Failed to update reference configuration template customizable data for Id {request.Id}, error : {ex.Message}");
            return new UpdateOperationResponseDTO
            {
                ItemId = request.Id.ToString(),
                IsUpdated = false,
                ErrorMessage = ex.Message
            };
        }
    }

    /// <summary>
    /// Deletes every row through the private overload, which sends no signals, then broadcasts
    /// once, even if some deletions were refused.
    /// </summary>
    public async Task<DeleteMultipleOperationResponseDTO> DeleteAllReferenceConfigurationsAsync()
    {
        List<ReferenceConfiguration> allItemsToDelete = _repository.GetAll<ReferenceConfiguration>();
        Task<DeleteOperationResponseDTO>[] deleteTasks =
            allItemsToDelete.Select(DeleteReferenceConfigurationAsync).ToArray();
        DeleteOperationResponseDTO[] deleteOperationResponses = await Task.WhenAll(deleteTasks);

        HandleReferenceConfigurationChanges();
        return new DeleteMultipleOperationResponseDTO
        {
            DeleteOperationResponses = deleteOperationResponses
        };
    }

    /// <summary>
    /// alert lets batch callers suppress the per-item signal. A signal is sent only when the row
    /// was actually deleted.
    /// </summary>
    public async Task<DeleteOperationResponseDTO> DeleteReferenceConfigurationAsync(int id, bool alert = true)
    {
        ReferenceConfiguration? referenceConfigurationToDelete = _repository.GetById<ReferenceConfiguration>(id);
        if (referenceConfigurationToDelete == null)
        {
            return new DeleteOperationResponseDTO
            {
                ItemId = id.ToString(),
                IsDeleted = false,
                ErrorMessage = _localize["Reference configuration not found!"]
            };
        }

        DeleteOperationResponseDTO result = await DeleteReferenceConfigurationAsync(referenceConfigurationToDelete);
        if (alert && result.IsDeleted)
        {
            HandleReferenceConfigurationChanges();
        }

        return result;
    }

    public async Task<DeleteMultipleOperationResponseDTO> DeleteMultipleReferenceConfigurationsAsync(MultipleItemRequestDTO request)
    {
        // alert is false so that a batch of N ids sends one signal at the end instead of N.
        Task<DeleteOperationResponseDTO>[] deleteTasks =
            request.GetValidIntIds().Select(id => DeleteReferenceConfigurationAsync(id, false)).ToArray();
        DeleteOperationResponseDTO[] deleteOperationResponses = await Task.WhenAll(deleteTasks);
        HandleReferenceConfigurationChanges();
        return new DeleteMultipleOperationResponseDTO
        {
            DeleteOperationResponses = deleteOperationResponses
        };
    }

    /// <summary>
    /// Refuses deletion while any group references this id as its template, and lists those group
    /// names in the message. Otherwise it removes the stored object and the database row.
    /// </summary>
    private async Task<DeleteOperationResponseDTO> DeleteReferenceConfigurationAsync(ReferenceConfiguration referenceConfiguration)
    {
        try
        {
            List<Group> groupsUsingReferenceConfiguration =
                _repository.Where<Group>(g => g.ReferenceConfigurationTemplateId == referenceConfiguration.Id);
            if (groupsUsingReferenceConfiguration.Any())
            {
                string groupNames = string.Join(", ", groupsUsingReferenceConfiguration.Select(g => $"'{g.Name}'"));
                return new DeleteOperationResponseDTO
                {
                    ItemId = referenceConfiguration.Id.ToString(),
                    IsDeleted = false,
                    ErrorMessage = _localize[$"Reference configuration is used by groups {groupNames}. Please dissociate them first."]
                };
            }

            // The storage deletion call is issued before the database row is removed.
            _clientManagerInterface.DeleteFileAsync(referenceConfiguration.ObjectKey);
            _repository.Delete(referenceConfiguration);
            return new DeleteOperationResponseDTO
            {
                ItemId = referenceConfiguration.Id.ToString(),
                IsDeleted = true
            };
        }
        catch (Exception ex)
        {
            return new DeleteOperationResponseDTO
            {
                ItemId = referenceConfiguration.Id.ToString(),
                IsDeleted = false,
                ErrorMessage = ex.Message
            };
        }
    }

    /// <summary>
    /// Always broadcasts a ReferenceConfigurationUpdated signal tagged with the caller's client id.
    /// When deployment data changed, it first runs deployment change handling and broadcasts a
    /// GroupUpdated signal.
    /// </summary>
    private void HandleReferenceConfigurationChanges(bool areDeploymentDataUpdated = false)
    {
        _logger.LogDebug($"ReferenceConfigurationBL : HandleReferenceConfigurationChanges.");

        if (areDeploymentDataUpdated)
        {
            _deploymentServiceInterface.HandleDeploymentChanges(_applicationContext);

            GroupUpdatedInterServiceSignal groupUpdatedSignal = new();
            InterServiceSignalMessage interGroupUpdatedSignalMessage = new()
            {
                Id = groupUpdatedSignal.GetId(),
                Payload = JsonSerializer.Serialize(groupUpdatedSignal),
                AssociatedClientId = _applicationContext.AssociatedClientId
            };

            _interServiceSignalClient.SendToAll(interGroupUpdatedSignalMessage);
        }

        ReferenceConfigurationUpdatedInterServiceSignal rcUpdatedSignal = new();
        InterServiceSignalMessage interSignalMessage = new()
        {
            Id = rcUpdatedSignal.GetId(),
            Payload = JsonSerializer.Serialize(rcUpdatedSignal),
            AssociatedClientId = _applicationContext.AssociatedClientId
        };

        _interServiceSignalClient.SendToAll(interSignalMessage);
    }

    /// <summary>
    /// Reads the id as a template, so a plain configuration row is not returned as a template DTO.
    /// </summary>
    public ReferenceConfigurationTemplateDTO? GetReferenceConfigurationTemplateDTO(int id)
    {
        ReferenceConfigurationTemplate? referenceConfigurationTemplateDTO = _repository.GetById<ReferenceConfigurationTemplate>(id);
        return _mapper.Map<ReferenceConfigurationTemplateDTO>(referenceConfigurationTemplateDTO);
    }

    /// <summary>
    /// Returns the raw entity without catalog enrichment, for use by other server code.
    /// </summary>
    internal ReferenceConfiguration? GetReferenceConfiguration(int id)
    {
        return _repository.GetById<ReferenceConfiguration>(id);
    }
}
