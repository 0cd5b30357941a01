/*
 * Exposes reference configurations over HTTP under api/ReferenceConfiguration, and each action is
 * a thin pass-through to the injected ReferenceConfigurationBL, which does the lookup, export,
 * import, creation, update or deletion. Every read and export action requires the IsViewer policy,
 * and every changing action requires IsEditor. Single-item and template reads turn a null result
 * into a 404; the other actions return the business layer's response DTO unchanged. Import is the
 * only action with logic of its own: it parses the form metadata and buffers the uploaded file
 * before handing both over.
 */
using Allanor.WaveManager.Server.Services.BusinessLogicServices;
using Allanor.WaveManager.Shared.DTO.Multiple;
using Allanor.WaveManager.Shared.DTO.ReferenceConfigurations;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Allanor.WaveManager.Shared.DTO.Files;
using Allanor.WaveManager.Shared.Extensions;

namespace Allanor.WaveManager.Server.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class ReferenceConfigurationController : ControllerBase
    {
        /// <summary>
        /// The controller's only state is this business-layer instance, supplied through
        /// constructor injection.
        /// </summary>
        private readonly ReferenceConfigurationBL _referenceConfigurationBL;
        /// <summary>
        /// One constant feeds both limits on the import action, so the whole request and the
        /// multipart body share the same 104,857,600-byte cap.
        /// </summary>
        private const long MAX_UPLOAD_File_MB = 100 * 1024 * 1024; // Set the maximum upload file size in bytes (100MB)

        public ReferenceConfigurationController(ReferenceConfigurationBL referenceConfigurationBL)
        {
            _referenceConfigurationBL = referenceConfigurationBL;
        }

        [HttpGet]
        [Authorize(Policy = "IsViewer")]
        public IEnumerable<ReferenceConfigurationDTO> GetAllReferenceConfigurationDTOs()
        {
            return _referenceConfigurationBL.GetAllReferenceConfigurationDTOs();
        }

        /// <summary>
        /// The {id} segment has no int constraint, but GET on .../multiple still reaches the
        /// multiple action below, because routing prefers a literal segment over a parameter.
        /// </summary>
        [HttpGet("{id}")]
        [Authorize(Policy = "IsViewer")]
        public IActionResult GetReferenceConfigurationDTO(int id)
        {
            var referenceConfigurationDTO = _referenceConfigurationBL.GetReferenceConfigurationDTO(id);

            if (referenceConfigurationDTO is null)
            {
                return NotFound();
            }
            return Ok(referenceConfigurationDTO);
        }

        /// <summary>
        /// The ids come from the query string and are bound into MultipleItemRequestDTO rather than
        /// read from a body.
        /// </summary>
        [HttpGet("multiple")]
        [Authorize(Policy = "IsViewer")]
        public IEnumerable<ReferenceConfigurationDTO> GetMultipleReferenceConfigurationDTO([FromQuery] MultipleItemRequestDTO multipleProductRequestDTO)
        {
            return _referenceConfigurationBL.GetMultipleReferenceConfigurationDTOs(multipleProductRequestDTO);
        }

        /// <summary>
        /// The :int constraint keeps export/multiple from being taken as an id, and it also keeps
        /// non-numeric ids out of this action.
        /// </summary>
        [HttpGet("export/{id:int}")]
        [Authorize(Policy = "IsViewer")]
        public async Task<FileExportResponseDTO> ExportReferenceConfigurationFileAsync(int id)
        {
            return await _referenceConfigurationBL.ExportReferenceConfigurationFileAsync(id);
        }

        [HttpGet("export/multiple")]
        [Authorize(Policy = "IsViewer")]
        public async Task<IEnumerable<FileExportResponseDTO>> ExportMultipleReferenceConfigurationFilesAsync([FromQuery] MultipleItemRequestDTO multipleReferenceConfigurationRequestDTO)
        {
            return await _referenceConfigurationBL.ExportMultipleReferenceConfigurationFilesAsync(multipleReferenceConfigurationRequestDTO);
        }

        [HttpPost("import")]
        [RequestSizeLimit(MAX_UPLOAD_File_MB)] // Increase limit to 100MB
        [RequestFormLimits(MultipartBodyLengthLimit = MAX_UPLOAD_File_MB)] // Match the form limit
        [Authorize(Policy = "IsEditor")]
        public async Task<CreateOperationResponseDTO> ImportReferenceConfigurationAsync([FromForm] string serializedData, [FromForm] IFormFile file)
        {
            // A failure in parsing, copying or the business call ends as a response with IsCreated
            // false instead of an exception leaving the action.
            try
            {
                // The metadata arrives as a plain string form field next to the file, so it is
                // parsed here; if parsing fails, the file is never read.
                var deserializationResult = serializedData.TryDeserialize<ReferenceConfigurationImportRequestDTO>();

                if (deserializationResult.Success)
                {
                    // The whole upload is buffered in memory, up to the cap above, and the using
                    // declaration disposes it when the method returns, after the business call has
                    // been awaited.
                    using var stream = new MemoryStream();
                    await file.CopyToAsync(stream);

                    var response = await _referenceConfigurationBL.ImportReferenceConfigurationAsync(stream, deserializationResult.Value);
                    return response;
                }

                // A parse failure reports the parser's own message to the caller.
                return new CreateOperationResponseDTO
                {
                    IsCreated = false,
                    ErrorMessage = deserializationResult.ErrorMessage
                };
            }
            catch (Exception ex)
            {
                // Only the exception message goes back, so the client gets a normal response body
                // carrying the error text.
                return new CreateOperationResponseDTO
                {
                    IsCreated = false,
                    ErrorMessage = ex.Message
                };
            }
        }

        [HttpPost("from-product")]
        [Authorize(Policy = "IsEditor")]
        public async Task<CreateOperationResponseDTO> CreateProductReferenceConfigurationFileAsync(ProductReferenceConfigurationUploadRequestDTO request)
        {
            // Both values are taken straight from the request body; any validation of the product
            // id or type is left to the business layer.
            CreateOperationResponseDTO response = await _referenceConfigurationBL.CreateProductReferenceConfigurationAsync(request.ProductId, request.ReferenceConfigurationType);

            return response;
        }

        [HttpPost("from-product/multiple")]
        [Authorize(Policy = "IsEditor")]
        public async Task<CreateMultipleOperationResponseDTO> CreateMultipleProductReferenceConfigurationFilesAsync(MultipleProductReferenceConfigurationUploadRequestDTO request)
        {
            CreateMultipleOperationResponseDTO response = await _referenceConfigurationBL.CreateMultipleProductReferenceConfigurationsAsync(request.ItemIds, request.ReferenceConfigurationType);

            return response;
        }

        [HttpPut("info")]
        [Authorize(Policy = "IsEditor")]
        public UpdateOperationResponseDTO UpdateReferenceConfigurationInfo(ReferenceConfigurationInfoUpdateRequestDTO request)
        {
            return _referenceConfigurationBL.UpdateReferenceConfigurationInfo(request);
        }

        /// <summary>
        /// A DELETE on the bare controller route, with no segment, removes all reference
        /// configurations in one call.
        /// </summary>
        [HttpDelete]
        [Authorize(Policy = "IsEditor")]
        public async Task<DeleteMultipleOperationResponseDTO> DeleteAllReferenceConfigurations()
        {
            return await _referenceConfigurationBL.DeleteAllReferenceConfigurationsAsync();
        }

        [HttpDelete("{id}")]
        [Authorize(Policy = "IsEditor")]
        public async Task<DeleteOperationResponseDTO> DeleteReferenceConfiguration(int id)
        {
            return await _referenceConfigurationBL.DeleteReferenceConfigurationAsync(id, true);
        }

        /// <summary>
        /// This literal route beats DELETE {id}; the ids to delete are bound from the query string.
        /// </summary>
        [HttpDelete("multiple")]
        [Authorize(Policy = "IsEditor")]
        public async Task<DeleteMultipleOperationResponseDTO> DeleteMultipleReferenceConfigurations([FromQuery] MultipleItemRequestDTO multipleReferenceConfigurationRequestDTO)
        {
            DeleteMultipleOperationResponseDTO response = await _referenceConfigurationBL.DeleteMultipleReferenceConfigurationsAsync(multipleReferenceConfigurationRequestDTO);

            return response;
        }

        [HttpGet("template/{id}")]
        [Authorize(Policy = "IsViewer")]
        public IActionResult GetReferenceConfigurationTemplateAsync(int id)
        {
            // A missing template gives a 404, as the single-item read does, instead of an empty
            // success.
            var templateDTO = _referenceConfigurationBL.GetReferenceConfigurationTemplateDTO(id);

            if (templateDTO is null)
            {
                return NotFound();
            }
            return Ok(templateDTO);
        }

        [HttpPut("template/customizable-data")]
        [Authorize(Policy = "IsEditor")]
        public UpdateOperationResponseDTO UpdateReferenceConfigurationTemplateCustomizableData(ReferenceConfigurationTemplateCustomizableDataUpdateRequestDTO request)
        {
            return _referenceConfigurationBL.UpdateReferenceConfigurationTemplateCustomizableData(request);
        }
    }
}
