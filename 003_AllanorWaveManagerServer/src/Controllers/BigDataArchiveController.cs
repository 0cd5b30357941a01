/*
 * Serves big-data archives over HTTP through BigDataArchiveBL: a filtered listing, file export for
 * one or several archives, and deletion of one, several or all archives. Listing and export
 * require Policies.IsViewer, and deletion requires Policies.IsEditor.
 */
using Allanor.WaveManager.Shared.Policies;
using Allanor.WaveManager.Server.Services.BusinessLogicServices;
using Allanor.WaveManager.Shared.DTO.BigDataArchives;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Files;
using Allanor.WaveManager.Shared.DTO.Multiple;
using Allanor.WaveManager.Shared.DTO.Records;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Allanor.WaveManager.Server.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class BigDataArchiveController : ControllerBase
    {

        private readonly BigDataArchiveBL _bigDataArchiveBL;

        public BigDataArchiveController(BigDataArchiveBL bigDataArchiveBL)
        {
            _bigDataArchiveBL = bigDataArchiveBL;
        }
        /// <summary>
        /// This is the only synchronous action. Its filter is bound from the JSON body.
        /// </summary>
        [HttpPost("filtered")]
        [Authorize(Policy = Policies.IsViewer)]
        public IEnumerable<BigDataArchiveDTO> GetFilteredHighVolumeDataDTOs(FilteredBigDataArchiveRequestDTO request)
        {
            return _bigDataArchiveBL.GetFilteredBigDataArchiveDTOs(request);
        }


        /// <summary>
        /// The int constraint keeps the literal "multiple" from matching this template, so GET
        /// export/multiple goes to the next action.
        /// </summary>
        [HttpGet("export/{id:int}")]
        [Authorize(Policy = Policies.IsViewer)]
        public async Task<FileExportResponseDTO> ExportBigDataArchiveFileAsync(int id)
        {
            return await _bigDataArchiveBL.ExportBigDataArchiveFileAsync(id);
        }

        /// <summary>
        /// [FromQuery] binds the request object's properties from the query string, so the
        /// selection travels in the URL.
        /// </summary>
        [HttpGet("export/multiple")]
        [Authorize(Policy = Policies.IsViewer)]
        public async Task<IEnumerable<FileExportResponseDTO>> ExportMultipleBigDataArchiveFilesAsync([FromQuery] MultipleItemRequestDTO multipleReferenceConfigurationRequestDTO)
        {
            return await _bigDataArchiveBL.ExportMultipleBigDataArchiveFilesAsync(multipleReferenceConfigurationRequestDTO);
        }


        /// <summary>
        /// With no template, this action answers DELETE api/BigDataArchive and takes no selection.
        /// </summary>
        [HttpDelete]
        [Authorize(Policy = Policies.IsEditor)]
        public async Task<DeleteMultipleOperationResponseDTO> DeleteAllBigDataArchives()
        {
            return await _bigDataArchiveBL.DeleteAllBigDataArchivesAsync();
        }



        /// <summary>
        /// "{id}" has no constraint. The literal "multiple" route still takes precedence for DELETE
        /// api/BigDataArchive/multiple, and a non-numeric id fails binding and returns 400. The
        /// second argument is always true from this endpoint.
        /// </summary>
        [HttpDelete("{id}")]
        [Authorize(Policy = Policies.IsEditor)]
        public async Task<DeleteOperationResponseDTO> DeleteBigDataArchive(int id)
        {
            return await _bigDataArchiveBL.DeleteBigDataArchiveAsync(id, true);
        }

        [HttpDelete("multiple")]
        [Authorize(Policy = Policies.IsEditor)]
        public async Task<DeleteMultipleOperationResponseDTO> DeleteMultipleBigDataArchives([FromQuery] MultipleItemRequestDTO multipleRequestDTO)
        {
            return await _bigDataArchiveBL.DeleteMultipleBigDataArchivesAsync(multipleRequestDTO);
        }

    }
}
