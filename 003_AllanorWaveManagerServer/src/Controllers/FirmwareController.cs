/*
 * Serves firmware records and their files: listing and lookup, file export singly or in bulk,
 * import of a new firmware from a multipart upload, info edits and deletion. Every action is
 * handed to FirmwareBL; reads require IsViewer and changes require IsEditor. Bulk operations take
 * a MultipleItemRequestDTO bound from the query string, since they are GET or DELETE requests.
 * Import is the only action with its own error handling, turning bad metadata or any thrown
 * exception into a failed CreateOperationResponseDTO.
 */
using Allanor.WaveManager.Server.Services.BusinessLogicServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Files;
using Allanor.WaveManager.Shared.DTO.Firmwares;
using Allanor.WaveManager.Shared.DTO.Multiple;
using Allanor.WaveManager.Shared.Extensions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Allanor.WaveManager.Server.Controllers;

[Route("api/[controller]")]
[ApiController]
public class FirmwareController(FirmwareBL firmwareBL) : ControllerBase
{
    /// <summary>
    /// The value is in bytes, 100 × 1024 × 1024 = 104857600, because both the request size limit
    /// and the multipart body limit on the import action are counted in bytes.
    /// </summary>
    private const long MAX_UPLOAD_File_MB = 104857600; // 100 mb max images
    private readonly FirmwareBL _firmwareBL = firmwareBL;

    #region Firmware

    [HttpGet]
    [Authorize(Policy = "IsViewer")]
    public IEnumerable<FirmwareDTO> GetAllFirmwareDTOs()
    {
        return _firmwareBL.GetAllFirmwareDTOs();
    }

    [HttpGet("{id}")]
    [Authorize(Policy = "IsViewer")]
    public IActionResult GetFirmwareDTO(int id)
    {
        FirmwareDTO? firmwareDTO = _firmwareBL.GetFirmwareDTO(id);

        if (firmwareDTO == null)
        {
            return NotFound();
        }

        return Ok(firmwareDTO);
    }

    [HttpGet("multiple")]
    [Authorize(Policy = "IsViewer")]
    public IEnumerable<FirmwareDTO> GetMultipleFirmwareDTO([FromQuery] MultipleItemRequestDTO multipleProductRequestDTO)
    {
        return _firmwareBL.GetMultipleFirmwareDTOs(multipleProductRequestDTO);
    }

    #endregion Firmware

    #region FileManagers

    /// <summary>
    /// The int constraint keeps "export/multiple" from matching this template, so the two export
    /// routes never compete.
    /// </summary>
    [HttpGet("export/{id:int}")]
    [Authorize(Policy = "IsViewer")]
    public async Task<FileExportResponseDTO> ExportFirmwareFileAsync(int id)
    {
        FileExportResponseDTO exportResponseDTO = await _firmwareBL.ExportFirmwareFileAsync(id);
        return exportResponseDTO;
    }

    [HttpGet("export/multiple")]
    [Authorize(Policy = "IsViewer")]
    public async Task<IEnumerable<FileExportResponseDTO>> ExportMultipleFirmwareFilesAsync([FromQuery] MultipleItemRequestDTO multipleFirmwareRequestDTO)
    {
        IEnumerable<FileExportResponseDTO> exportResponseDTOs = await _firmwareBL.ExportMultipleFirmwareFilesAsync(multipleFirmwareRequestDTO);
        return exportResponseDTOs;
    }

    [HttpPost("import")]
    [RequestSizeLimit(MAX_UPLOAD_File_MB)]
    [RequestFormLimits(MultipartBodyLengthLimit = MAX_UPLOAD_File_MB)]
    [Authorize(Policy = "IsEditor")]
    public async Task<CreateOperationResponseDTO> ImportFirmwareAsync([FromForm] string serializedData, [FromForm] IFormFile file)
    {
        try
        {
            (bool success, FirmwareImportRequestDTO? request, string? error) deserializationResult = serializedData.TryDeserialize<FirmwareImportRequestDTO>();

            if (deserializationResult.success)
            {
                using MemoryStream stream = new();
                await file.CopyToAsync(stream);
                // The null-forgiving operator relies on request being set whenever success is
                // true.
                CreateOperationResponseDTO responseDTO = await _firmwareBL.ImportFirmwareAsync(stream, deserializationResult.request!);
                return responseDTO;
            }
            else
            {
                return new CreateOperationResponseDTO
                {
                    IsCreated = false,
                    ErrorMessage = deserializationResult.error
                };
            }
        }
        catch (Exception ex)
        {
            // Any exception, whether from copying the file or from the import itself, is reported
            // in the response body with its message instead of propagating.
            return new CreateOperationResponseDTO
            {
                IsCreated = false,
                ErrorMessage = ex.Message
            };
        }
    }

    #endregion FileManagers

    #region Edition

    [HttpPut("info")]
    [Authorize(Policy = "IsEditor")]
    public UpdateOperationResponseDTO UpdateFirmwareInfo(FirmwareInfoUpdateRequestDTO request)
    {
        return _firmwareBL.UpdateFirmwareInfo(request);
    }
    #endregion Edition

    #region Deletion

    [HttpDelete]
    [Authorize(Policy = "IsEditor")]
    public async Task<DeleteMultipleOperationResponseDTO> DeleteAllFirmwares()
    {
        DeleteMultipleOperationResponseDTO responseDTO = await _firmwareBL.DeleteAllFirmwaresAsync();

        return responseDTO;
    }

    [HttpDelete("{id}")]
    [Authorize(Policy = "IsEditor")]
    public async Task<DeleteOperationResponseDTO> DeleteFirmware(int id)
    {
        DeleteOperationResponseDTO responseDTO = await _firmwareBL.DeleteFirmwareAsync(id, true);

        return responseDTO;
    }

    /// <summary>
    /// The literal "multiple" segment outranks {id}, so DELETE api/Firmware/multiple reaches this
    /// action and not DeleteFirmware.
    /// </summary>
    [HttpDelete("multiple")]
    [Authorize(Policy = "IsEditor")]
    public async Task<DeleteMultipleOperationResponseDTO> DeleteMultipleFirmwares([FromQuery] MultipleItemRequestDTO multipleFirmwareRequestDTO)
    {
        DeleteMultipleOperationResponseDTO responseDTO = await _firmwareBL.DeleteMultipleFirmwaresAsync(multipleFirmwareRequestDTO);
        return responseDTO;
    }


    #endregion Deletion
}
