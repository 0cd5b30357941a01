/*
 * Serves Wmlog entries under api/Wmlog through the injected WmlogBL, all behind IsViewer. The
 * filtered query is a POST whose results are sorted here by creation time. Archived entries come
 * either by single archive id or by a query-string item list.
 */
using Allanor.WaveManager.Server.Services.BusinessLogicServices;
using Allanor.WaveManager.Shared.DTO.Logging;
using Allanor.WaveManager.Shared.DTO.Multiple;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Allanor.WaveManager.Server.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class WmlogController : ControllerBase
    {
        private readonly WmlogBL _wmlogBL;

        public WmlogController(WmlogBL wmlogBL)
        {
            _wmlogBL = wmlogBL;
        }

        [HttpPost("filtered")]
        [Authorize(Policy = "IsViewer")]
        public async Task<IEnumerable<WmlogDTO>> GetFilteredWmlogDTOs(FilteredLogRequestDTO wmlogRequestDTO)
        {
            IEnumerable<WmlogDTO> wmlogDTOs = await _wmlogBL.GetFilteredLogDTOsAsync(wmlogRequestDTO);
            // Only this endpoint sorts, ascending by CreationDateTime_Utc; archived results keep
            // the business layer's order.
            return wmlogDTOs.OrderBy(wl => wl.CreationDateTime_Utc);
        }

        [HttpGet("archive/data/{archiveId}")]
        [Authorize(Policy = "IsViewer")]
        public async Task<IEnumerable<WmlogDTO>> GetArchivedWmlogDTOsAsync(int archiveId) => await _wmlogBL.GetArchivedWmlogDTOsAsync(archiveId);

        /// <summary>
        /// The literal multiple outranks {archiveId}, so this route is not captured by the
        /// single-archive action; [FromQuery] binds the GET's request from the query string.
        /// </summary>
        [HttpGet("archive/data/multiple")]
        [Authorize(Policy = "IsViewer")]
        public async Task<IEnumerable<WmlogDTO>> GetMultipleArchivedWmlogDTOsAsync([FromQuery] MultipleItemRequestDTO request) =>
            await _wmlogBL.GetMultipleArchivedWmlogDTOsAsync(request);
    }
}
