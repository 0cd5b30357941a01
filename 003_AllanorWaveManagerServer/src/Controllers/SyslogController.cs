/*
 * Serves syslog entries over HTTP to callers holding the IsViewer policy, either entries chosen by
 * a filter or entries stored under an archive id, all fetched through the injected SyslogBL. The
 * controller sorts filtered results and the indexed variants ascending by ProductionDateTime_Utc
 * before returning them. The indexed variants then pass that ordered sequence, with the same
 * timestamp as key, to IndexedContentResponseDTO.GetIndexedContentResponse together with the
 * request. The plain archive reads return whatever order the business layer gives.
 */
using Allanor.WaveManager.Server.Services.BusinessLogicServices;
using Allanor.WaveManager.Shared.DTO.Indexed;
using Allanor.WaveManager.Shared.DTO.Logging;
using Allanor.WaveManager.Shared.DTO.Multiple;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Allanor.WaveManager.Server.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class SyslogController : ControllerBase
    {
        private readonly SyslogBL _syslogBL;

        public SyslogController(SyslogBL syslogBL)
        {
            _syslogBL = syslogBL;
        }

        /// <summary>
        /// POST is used so the filter can travel in the request body. OrderBy is a stable sort, so
        /// entries with equal timestamps keep the order the business layer returned.
        /// </summary>
        [HttpPost("filtered")]
        [Authorize(Policy = "IsViewer")]
        public async Task<IEnumerable<SyslogDTO>> GetFilteredSyslogDTOsAsync(FilteredLogRequestDTO syslogRequestDTO)
        {
            var filteredSyslog = await _syslogBL.GetFilteredLogDTOsAsync(syslogRequestDTO);
            return filteredSyslog.OrderBy(wl => wl.ProductionDateTime_Utc);
        }

        [HttpPost("filtered/indexed")]
        [Authorize(Policy = "IsViewer")]
        public async Task<IndexedContentResponseDTO<SyslogDTO>> GetIndexedFilteredSyslogDTOsAsync(FilteredIndexedLogRequestDTO request)
        {
            // GetFiletredRequest reduces the indexed request to a plain filter, so both filtered
            // endpoints share one business query; the results are ordered before indexing, and the
            // indexer uses the same timestamp as key.
            var syslogs = await _syslogBL.GetFilteredLogDTOsAsync(request.GetFiletredRequest());
            var orderedLogs = syslogs.OrderBy(wl => wl.ProductionDateTime_Utc);
            return IndexedContentResponseDTO<SyslogDTO>.GetIndexedContentResponse(request, orderedLogs, s => s.ProductionDateTime_Utc);
        }

        [HttpGet("archive/data/{archiveId}")]
        [Authorize(Policy = "IsViewer")]
        public async Task<IEnumerable<SyslogDTO>> GetArchivedSyslogDTOsAsync(int archiveId)
        {
            // No sorting is applied here, unlike the indexed archive action below.
            var filteredSyslog = await _syslogBL.GetArchivedSyslogDTOsAsync(archiveId);
            return filteredSyslog;
        }

        [HttpPost("archive/data/indexed")]
        [Authorize(Policy = "IsViewer")]
        public async Task<IndexedContentResponseDTO<SyslogDTO>> GetIndexedArchivedSyslogDTOsAsync(BigDataArchiveIndexedContentRequestDTO request)
        {
            // The archive is loaded in full by id, and the indexing is applied afterwards in the
            // controller.
            var archivedLogs = await _syslogBL.GetArchivedSyslogDTOsAsync(request.ArchiveId);
            var orderedLogs = archivedLogs.OrderBy(wl => wl.ProductionDateTime_Utc);
            return IndexedContentResponseDTO<SyslogDTO>.GetIndexedContentResponse(request, orderedLogs, s => s.ProductionDateTime_Utc);
        }

        /// <summary>
        /// The literal multiple segment routes separately from {archiveId}, and the archive ids are
        /// bound from the query string.
        /// </summary>
        [HttpGet("archive/data/multiple")]
        [Authorize(Policy = "IsViewer")]
        public async Task<IEnumerable<SyslogDTO>> GetMultipleArchivedSyslogDTOsAsync([FromQuery] MultipleItemRequestDTO request)
        {
            var filteredSyslog = await _syslogBL.GetMultipleArchivedSyslogDTOsAsync(request);
            return filteredSyslog;
        }
    }
}
