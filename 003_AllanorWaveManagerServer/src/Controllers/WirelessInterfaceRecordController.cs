/*
 * Serves time series and roaming records for wireless interfaces under
 * api/WirelessInterfaceRecord, passing every query to the injected WirelessInterfaceRecordBL.
 * Filtered queries are POSTs with the filter in the body, with single and multiple variants for
 * the interface, RSSI and association series. Roaming records come either from live filtered data
 * or from an archive by id. The two indexed endpoints fetch the full set, sort it by production
 * time, and hand it to IndexedContentResponseDTO along with the request and the timestamp key. All
 * actions require IsViewer.
 */
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Server.Services.BusinessLogicServices;
using Allanor.WaveManager.Shared.DTO.Indexed;
using Allanor.WaveManager.Shared.DTO.Logging;
using Allanor.WaveManager.Shared.DTO.Multiple;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.DTO.Records;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Allanor.WaveManager.Server.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class WirelessInterfaceRecordController : ControllerBase
    {
        private readonly WirelessInterfaceRecordBL _wirelessInterfaceRecordBL;

        public WirelessInterfaceRecordController(WirelessInterfaceRecordBL wirelessInterfaceRecordBL)
        {
            _wirelessInterfaceRecordBL = wirelessInterfaceRecordBL;
        }

        [HttpPost("filtered")]
        [Authorize(Policy = "IsViewer")]
        public async Task<WirelessInterfaceRecordSerieDTO> GetFilteredWirelessInterfaceRecordSerieDTOAsync(
            FilteredProductItemRecordRequestDTO wirelessInterfaceRecordRequestDTO
        ) => await _wirelessInterfaceRecordBL.GetFilteredWirelessInterfaceRecordSerieDTOAsync(wirelessInterfaceRecordRequestDTO);

        /// <summary>
        /// Returns a collection of series instead of one; the business layer decides how they map
        /// to the items in the request.
        /// </summary>
        [HttpPost("filtered/multiple")]
        [Authorize(Policy = "IsViewer")]
        public async Task<IEnumerable<WirelessInterfaceRecordSerieDTO>> GetFilteredMultipleWirelessInterfaceRecordSerieDTOAsync(
            FilteredMultipleProductItemRecordRequestDTO wirelessInterfaceRecordRequestDTO
        ) => await _wirelessInterfaceRecordBL.GetFilteredMultipleWirelessInterfaceRecordSerieDTOAsync(wirelessInterfaceRecordRequestDTO);

        /// <summary>
        /// RSSI and association series use the same request types as the interface series but
        /// return the generic ProductItemRecordSerieDTO.
        /// </summary>
        [HttpPost("rssi/filtered")]
        [Authorize(Policy = "IsViewer")]
        public async Task<ProductItemRecordSerieDTO> GetFilteredRssiRecordSerieDTOAsync(FilteredProductItemRecordRequestDTO wirelessInterfaceRecordRequestDTO) => 
            await _wirelessInterfaceRecordBL.GetFilteredRssiRecordSerieDTOAsync(wirelessInterfaceRecordRequestDTO);

        [HttpPost("rssi/filtered/multiple")]
        [Authorize(Policy = "IsViewer")]
        public async Task<IEnumerable<ProductItemRecordSerieDTO>> GetFilteredMultipleRssiRecordSerieDTOAsync(
            FilteredMultipleProductItemRecordRequestDTO wirelessInterfaceRecordRequestDTO
        ) => await _wirelessInterfaceRecordBL.GetFilteredMultipleRssiRecordSerieDTOAsync(wirelessInterfaceRecordRequestDTO);

        [HttpPost("association/filtered")]
        [Authorize(Policy = "IsViewer")]
        public async Task<ProductItemRecordSerieDTO> GetFilteredAssociationRecordSerieDTOAsync(
            FilteredProductItemRecordRequestDTO wirelessInterfaceRecordRequestDTO
        ) => await _wirelessInterfaceRecordBL.GetFilteredAssociationRecordSerieDTOAsync(wirelessInterfaceRecordRequestDTO);

        [HttpPost("association/filtered/multiple")]
        [Authorize(Policy = "IsViewer")]
        public async Task<IEnumerable<ProductItemRecordSerieDTO>> GetFilteredMultipleAssociationRecordSerieDTOAsync(
            FilteredMultipleProductItemRecordRequestDTO wirelessInterfaceRecordRequestDTO
        ) => await _wirelessInterfaceRecordBL.GetFilteredMultipleAssociationRecordSerieDTOAsync(wirelessInterfaceRecordRequestDTO);

        [HttpPost("roaming/filtered")]
        [Authorize(Policy = "IsViewer")]
        public async Task<IEnumerable<RoamingRecordDTO>> GetFilteredRoamingRecordDTOsAsync(FilteredProductItemRecordRequestDTO filteredRoamingRequestDTO) => 
            await _wirelessInterfaceRecordBL.GetFilteredRoamingRecordDTOsAsync(filteredRoamingRequestDTO);

        /// <summary>
        /// GetFiletredRequest turns the indexed request into a plain filtered request, so the
        /// roaming query matches the non-indexed endpoint, and every matching record loads before
        /// indexing.
        /// </summary>
        [HttpPost("roaming/filtered/indexed")]
        [Authorize(Policy = "IsViewer")]
        public async Task<IndexedContentResponseDTO<RoamingRecordDTO>> GetIndexedFilteredRoamingRecordDTOsAsync(FilteredIndexedProductItemRecordRequestDTO request)
        {
            // Sorting ascending by ProductionDateTime_Utc hands the indexer an ordered sequence.
            // OrderBy is stable, so records with equal timestamps keep the business layer's order,
            // and the sort only runs once the sequence is enumerated.
            IOrderedEnumerable<RoamingRecordDTO> wirelessInterfaceLogs = 
                (await _wirelessInterfaceRecordBL.GetFilteredRoamingRecordDTOsAsync(request.GetFiletredRequest())).OrderBy(wl => wl.ProductionDateTime_Utc);

            // The key selector is the same timestamp used for sorting, so the indexer sees its
            // keys in ascending order.
            return IndexedContentResponseDTO<RoamingRecordDTO>.GetIndexedContentResponse(request, wirelessInterfaceLogs, rr => rr.ProductionDateTime_Utc);
        }

        [HttpGet("roaming/archive/data/{archiveId}")]
        [Authorize(Policy = "IsViewer")]
        public async Task<IEnumerable<RoamingRecordDTO>> GetArchivedRoamingRecordDTOsAsync(int archiveId) => 
            await _wirelessInterfaceRecordBL.GetArchivedRoamingRecordDTOsAsync(archiveId);

        /// <summary>
        /// The archive id travels inside the POST body instead of the route; apart from that, this
        /// mirrors the live indexed endpoint.
        /// </summary>
        [HttpPost("roaming/archive/data/indexed")]
        [Authorize(Policy = "IsViewer")]
        public async Task<IndexedContentResponseDTO<RoamingRecordDTO>> GetIndexedArchivedRoamingRecordDTOsAsync(BigDataArchiveIndexedContentRequestDTO request)
        {
            IOrderedEnumerable<RoamingRecordDTO> wirelessInterfaceLogs = 
                (await _wirelessInterfaceRecordBL.GetArchivedRoamingRecordDTOsAsync(request.ArchiveId)).OrderBy(wl => wl.ProductionDateTime_Utc);

            return IndexedContentResponseDTO<RoamingRecordDTO>.GetIndexedContentResponse(request, wirelessInterfaceLogs, rr => rr.ProductionDateTime_Utc);
        }

        /// <summary>
        /// The literal segment multiple outranks {archiveId} in route matching. [FromQuery] is
        /// needed because ApiController would otherwise bind this complex parameter from the body.
        /// </summary>
        [HttpGet("roaming/archive/data/multiple")]
        [Authorize(Policy = "IsViewer")]
        public async Task<IEnumerable<RoamingRecordDTO>> GetMultipleArchivedRoamingRecordDTOsAsync([FromQuery] MultipleItemRequestDTO request) => 
            await _wirelessInterfaceRecordBL.GetMultipleArchivedRoamingRecordDTOsAsync(request);
    }
}
