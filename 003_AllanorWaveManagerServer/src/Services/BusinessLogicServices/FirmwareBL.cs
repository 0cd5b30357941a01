/*
 * Manages the firmware records of the client tied to the current application context. Records can
 * be listed or fetched as DTOs, and a binary image can be imported, with its header supplying the
 * identifiers. Name and description can be edited, stored files can be exported through presigned
 * download URLs, and unused records can be deleted. Imported bytes are uploaded to file storage
 * under an object key that is kept on the record, and export and delete use that key. Successful
 * imports, updates and single deletes broadcast a firmware-updated inter-service signal. Batch
 * deletes suppress the per-item signal and send one after all items finish.
 */
using System.Text.Json;
using Allanor.WaveManager.Communication.Data.FileSharing;
using Allanor.WaveManager.Communication.Data.InterServiceSignals;
using Allanor.WaveManager.Communication.Services.ClientManagerServices;
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Data.Services.DataAccessServices.Repositories;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Files;
using Allanor.WaveManager.Shared.DTO.Firmwares;
using Allanor.WaveManager.Shared.DTO.Multiple;
using Allanor.WaveManager.Shared.Tools;
using AutoMapper;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace Allanor.WaveManager.Server.Services.BusinessLogicServices
{
    public class FirmwareBL : BaseWmServerBL
    {
        private readonly IOperationalRepository _repository;
        private readonly IInterServiceSignalClient _interServiceSignalClient;
        private readonly IClientManagerInterface _clientManagerInterface;
        /// <summary>
        /// Read on each call through GetCurrentSetting, so timeouts follow the current setting
        /// rather than one captured at construction.
        /// </summary>
        private readonly CommandSettingBL _commandSettingBL;

        public FirmwareBL(ApplicationContext applicationContext, IMapper mapper, ILogger<FirmwareBL> logger, IStringLocalizer<FirmwareBL> localize, IOperationalRepository repository, IInterServiceSignalClient interServiceSignalClient, IClientManagerInterface clientManagerInterface, CommandSettingBL commandSettingBL) : base(applicationContext, mapper, logger, localize)
        {
            _repository = repository;
            _interServiceSignalClient = interServiceSignalClient;
            _clientManagerInterface = clientManagerInterface;
            _commandSettingBL = commandSettingBL;
        }

        public IEnumerable<FirmwareDTO> GetAllFirmwareDTOs()
        {
            // Each entity is mapped to a DTO by a LINQ Select, so mapping happens as the caller
            // enumerates the result.
            return _repository.GetAll<Firmware>().Select(f => _mapper.Map<FirmwareDTO>(f));
        }

        public FirmwareDTO GetFirmwareDTO(int id)
        {
            var firmware = _repository.GetById<Firmware>(id);
            return _mapper.Map<FirmwareDTO>(firmware);
        }

        public IEnumerable<FirmwareDTO> GetMultipleFirmwareDTOs(MultipleItemRequestDTO request)
        {
            // Ids go into a set, so duplicates collapse: for example, 3, 3, 7 becomes {3, 7} and
            // each record is returned once. Unknown ids simply match nothing.
            var ids = request.GetValidIntIds().ToHashSet();
            return _repository.Where<Firmware>(f => ids.Contains(f.Id)).Select(f => _mapper.Map<FirmwareDTO>(f));
        }
        
        /// <summary>
        /// An unknown id yields an error response instead of an exception. Otherwise the client
        /// manager is asked for a download URL for the stored object key, valid for
        /// PresignedUrlTimeout_S and bound to the request origin.
        /// </summary>
        public async Task<FileExportResponseDTO> ExportFirmwareFileAsync(int id)
        {
            var firmware = _repository.GetById<Firmware>(id);
            if (firmware == null)
            {
                return FileExportResponseDTO.GetErrorResponse(id, "Firmware not found!");
            }
            var commandSetting = _commandSettingBL.GetCurrentSetting();
            var presignedUrlResponse = await _clientManagerInterface.GetPresignedUrlAsync(firmware.ObjectKey, EFileSharingOperation.Download, "application/octet-stream", commandSetting.PresignedUrlTimeout_S, _applicationContext.RequestOrigin);
            return new FileExportResponseDTO
            {
                Id = id,
                IsAvailable = presignedUrlResponse.IsGenerated,
                PresignedUrl = presignedUrlResponse.PresignedURL,
                ErrorMessage = presignedUrlResponse.ErrorMessage
            };
        }
        
        public async Task<IEnumerable<FileExportResponseDTO>> ExportMultipleFirmwareFilesAsync(MultipleItemRequestDTO multipleFirmwareRequestDTO)
        {
            // Exports run concurrently, and WhenAll keeps input order, so results line up with the
            // requested ids. A missing id becomes an error entry rather than failing the whole
            // batch.
            return await Task.WhenAll(multipleFirmwareRequestDTO.GetValidIntIds().Select(ExportFirmwareFileAsync));
        }
        
        public async Task<CreateOperationResponseDTO> ImportFirmwareAsync(MemoryStream memoryStream, FirmwareImportRequestDTO request)
        {
            try
            {
                // A null stream becomes a null array through the null-conditional call and is
                // rejected the same way as an empty one.
                var firmwareBinContent = memoryStream?.ToArray();
                if (firmwareBinContent == null || firmwareBinContent.Length == 0)
                {
                    return CreateOperationResponseDTO.GetErrorResponse("Imported firmware file", "Invalid firmware file");
                }
                // The firmware id, version, hardware id and mask all come from this header, not
                // from the request. A null header means the bytes were not recognised as a
                // firmware image.
                var headerFirmware = FirmwareTools.ExtractFirmwareImageHeader(firmwareBinContent);
                if (headerFirmware == null)
                {
                    return CreateOperationResponseDTO.GetErrorResponse("Imported firmware file", "Invalid firmware file");
                }
                // The key is scoped under the associated client id and named with a UTC timestamp
                // down to milliseconds.
                var objectKey = $"{_applicationContext.AssociatedClientId}/firmwares/Firmware_{DateTime.UtcNow:yyyyMMddHHmmssfff}.bin";
                var commandSetting = _commandSettingBL.GetCurrentSetting();
                // Uploads use Timeout_S, a different setting from the presigned URL timeout used
                // by export.
                var fileUploadResponse = await _clientManagerInterface.UploadFileAsync(firmwareBinContent, objectKey, "application/octet-stream", commandSetting.Timeout_S);
                if (!fileUploadResponse.IsUploaded)
                {
                    return CreateOperationResponseDTO.GetErrorResponse("Imported firmware file", "Failed to upload firmware file, error " + fileUploadResponse.ErrorMessage);
                }
                // The record is inserted only after a successful upload, so a failed upload leaves
                // no database row. The returned entity supplies the new Id.
                var firmware = _repository.Insert(new Firmware
                {
                    CreationDateTime_Utc = DateTime.UtcNow,
                    Name = request.Name,
                    Description = request.Description,
                    FirmwareId = headerFirmware.FirmwareId,
                    Version = headerFirmware.FirmwareVersion,
                    HardId = headerFirmware.HardId,
                    HardIdMask = headerFirmware.HardIdMask,
                    ObjectKey = objectKey
                });
                HandleFirmwareChanges();
                return new CreateOperationResponseDTO { ItemId = firmware.Id.ToString(), IsCreated = true };
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Failed to import firmware");
                return CreateOperationResponseDTO.GetErrorResponse("Imported firmware file", "Internal error " + e.Message);
            }
        }

        /// <summary>
        /// Only Name and Description change. The header-derived fields and the object key stay as
        /// they were at import.
        /// </summary>
        public UpdateOperationResponseDTO UpdateFirmwareInfo(FirmwareInfoUpdateRequestDTO request)
        {
            try
            {
                var firmware = _repository.GetById<Firmware>(request.Id);
                if (firmware == null)
                {
                    return new UpdateOperationResponseDTO { ItemId = request.Id.ToString(), IsUpdated = false, ErrorMessage = _localize["Firmware not found!"] };
                }
                firmware.Name = request.Name;
                firmware.Description = request.Description;
                _repository.Update(firmware);
                HandleFirmwareChanges();
                return new UpdateOperationResponseDTO { ItemId = request.Id.ToString(), IsUpdated = true };
            }
            catch (Exception e)
            {
                _logger.LogError($"Failed to update firmware information for Id {request.Id}, error : {e.Message}");
                return new UpdateOperationResponseDTO { ItemId = request.Id.ToString(), IsUpdated = false, ErrorMessage = e.Message };
            }
        }

        /// <summary>
        /// Deletes every record concurrently, and records still linked to groups remain with an
        /// error entry. One signal is sent afterwards even if nothing was deleted.
        /// </summary>
        public async Task<DeleteMultipleOperationResponseDTO> DeleteAllFirmwaresAsync()
        {
            var firmwares = _repository.GetAll<Firmware>();
            var responses = await Task.WhenAll(firmwares.Select(DeleteFirmwareAsync));
            HandleFirmwareChanges();
            return new DeleteMultipleOperationResponseDTO
            {
                DeleteOperationResponses = responses
            };
        }

        /// <summary>
        /// Passing alert as false lets batch callers suppress the per-item signal. Even with alert
        /// true, the signal is sent only when the record was actually removed.
        /// </summary>
        public async Task<DeleteOperationResponseDTO> DeleteFirmwareAsync(int id, bool alert = true)
        {
            var firmware = _repository.GetById<Firmware>(id);
            if (firmware == null)
            {
                return new DeleteOperationResponseDTO { ItemId = id.ToString(), IsDeleted = false, ErrorMessage = _localize["Firmware not found!"] };
            }
            var response = await DeleteFirmwareAsync(firmware);
            if (alert && response.IsDeleted)
            {
                HandleFirmwareChanges();
            }
            return response;
        }

        public async Task<DeleteMultipleOperationResponseDTO> DeleteMultipleFirmwaresAsync(MultipleItemRequestDTO request)
        {
            // Each item is deleted without its own signal, and one signal follows once all have
            // completed.
            var responses = await Task.WhenAll(request.GetValidIntIds().Select(id => DeleteFirmwareAsync(id, false)));
            HandleFirmwareChanges();
            return new DeleteMultipleOperationResponseDTO
            {
                DeleteOperationResponses = responses
            };
        }

        /// <summary>
        /// Refuses to delete while any Group references this firmware. The error lists the group
        /// names quoted and comma-separated, for example 'North', 'South'.
        /// </summary>
        private async Task<DeleteOperationResponseDTO> DeleteFirmwareAsync(Firmware firmware)
        {
            try
            {
                var firmwareLinks = _repository.Where<Group>(g => g.FirmwareId == firmware.Id);
                if (firmwareLinks.Any())
                {
                    var groups = string.Join(", ", firmwareLinks.Select(g => "'" + g.Name + "'"));
                    return new DeleteOperationResponseDTO { ItemId = firmware.Id.ToString(), IsDeleted = false, ErrorMessage = _localize["Firmware is used by groups " + groups + ". Please dissociate them first."] };
                }
                _clientManagerInterface.DeleteFileAsync(firmware.ObjectKey);
                _repository.Delete(firmware);
                return new DeleteOperationResponseDTO { ItemId = firmware.Id.ToString(), IsDeleted = true };
            }
            catch (Exception e)
            {
                return new DeleteOperationResponseDTO { ItemId = firmware.Id.ToString(), IsDeleted = false, ErrorMessage = e.Message };
            }
        }

        /// <summary>
        /// Serialises a fresh FirmwareUpdatedInterServiceSignal as the payload under its own id and
        /// tags it with the associated client id, so receivers can tell which client's firmware
        /// changed.
        /// </summary>
        private void HandleFirmwareChanges()
        {
            var firmwareUpdatedSignal = new FirmwareUpdatedInterServiceSignal();
            _interServiceSignalClient.SendToAll(new InterServiceSignalMessage
            {
                Id = firmwareUpdatedSignal.GetId(),
                Payload = JsonSerializer.Serialize(firmwareUpdatedSignal),
                AssociatedClientId = _applicationContext.AssociatedClientId
            });
        }

        /// <summary>
        /// Returns the entity itself rather than a DTO. The other lookups in this class treat a
        /// null from GetById as not found.
        /// </summary>
        internal Firmware GetFirmware(int id)
        {
            return _repository.GetById<Firmware>(id);
        }
    }
}
