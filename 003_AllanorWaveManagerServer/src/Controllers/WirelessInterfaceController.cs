/*
 * Exposes wireless interface data over HTTP under api/WirelessInterface, passing each request to
 * the injected WirelessInterfaceBL. Results come back unchanged, except the single-item lookup,
 * which turns a null into 404. The reads cover interfaces, associated clients, mesh links, status
 * and bandwidth status, for all items, by id, or filtered by product. Every read needs the
 * IsViewer policy, and the one write, the chart colour update, needs IsEditor.
 */
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Server.Services.BusinessLogicServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.DTO.Status;
using Allanor.WaveManager.Shared.DTO.Tools;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Linq.Expressions;

namespace Allanor.WaveManager.Server.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class WirelessInterfaceController : ControllerBase
    {
        private readonly WirelessInterfaceBL _wirelessInterfaceBL;

        public WirelessInterfaceController(WirelessInterfaceBL wirelessInterfaceBL)
        {
            _wirelessInterfaceBL = wirelessInterfaceBL;
        }

        [HttpGet]
        [Authorize(Policy = "IsViewer")]
        public IEnumerable<WirelessInterfaceDTO> GetAllWirelessInterfaceDTOs() => _wirelessInterfaceBL.GetAllWirelessInterfaceDTOs();

        [HttpGet("{id}")]
        [Authorize(Policy = "IsViewer")]
        public IActionResult GetWirelessInterfaceDTO(int id)
        {
            var wirelessInterfaceDTO = _wirelessInterfaceBL.GetWirelessInterfaceDTO(id);
            // A missing id gives an empty 404 instead of a 200 with a null body.
            return wirelessInterfaceDTO == null ? NotFound() : Ok(wirelessInterfaceDTO);
        }

        /// <summary>
        /// Under ApiController the complex request binds from the POST body, and all of it reaches
        /// the business layer, unlike the status filters below.
        /// </summary>
        [HttpPost("filtered")]
        [Authorize(Policy = "IsViewer")]
        public IEnumerable<WirelessInterfaceDTO> GetFilteredWirelessInterfaceDTOs(FilteredProductItemRequestDTO wirelessInterfaceRequestDTO) =>
            _wirelessInterfaceBL.GetFullFilteredWirelessInterfaceDTOs(wirelessInterfaceRequestDTO);

        /// <summary>
        /// Only Id and ChartColor are passed on. The HTTP status stays 200 unless the call throws,
        /// so the outcome travels in the returned DTO.
        /// </summary>
        [HttpPut("chartColor")]
        [Authorize(Policy = "IsEditor")]
        public async Task<UpdateOperationResponseDTO> UpdateChartColorAsync(ChartColorUpdateRequestDTO chartColorRequestDTO
        ) => await _wirelessInterfaceBL.UpdateChartColorAsync(chartColorRequestDTO.Id, chartColorRequestDTO.ChartColor);

        /// <summary>
        /// Literal segments such as AssociatedClient and Status outrank the {id} parameter in route
        /// matching, so these paths never reach GetWirelessInterfaceDTO.
        /// </summary>
        [HttpGet("AssociatedClient")]
        [Authorize(Policy = "IsViewer")]
        public IEnumerable<AssociatedClientDTO> GetAssociatedClientDTOs() => _wirelessInterfaceBL.GetAllAssociatedClientDTOs();

        [HttpGet("{id}/AssociatedClient")]
        [Authorize(Policy = "IsViewer")]
        public IEnumerable<AssociatedClientDTO> GetAssociatedClientDTOs(int id) => _wirelessInterfaceBL.GetAssociatedClientDTOs(id);

        [HttpGet("{id}/MeshLink")]
        [Authorize(Policy = "IsViewer")]
        public IEnumerable<MeshLinkStatusDTO> GetMeshLinkDTOs(int id) => _wirelessInterfaceBL.GetMeshLinkDTOs(id);

        [HttpGet("Status")]
        [Authorize(Policy = "IsViewer")]
        public IEnumerable<WirelessInterfaceStatusDTO> GetWirelessInterfaceStatuses() => _wirelessInterfaceBL.GetAllWirelessInterfaceStatusDTOs();

        [HttpGet("Status/{id}")]
        [Authorize(Policy = "IsViewer")]
        public WirelessInterfaceStatusDTO GetWirelessInterfaceStatus(int id) => _wirelessInterfaceBL.GetWirelessInterfaceStatusDTO(id);

        /// <summary>
        /// Only request.ProductId is used. The cast makes the lambda an expression tree, not a
        /// delegate; for ProductId 5 it keeps interfaces whose ProductId equals 5.
        /// </summary>
        [HttpPost("Status/filtered")]
        [Authorize(Policy = "IsViewer")]
        public IEnumerable<WirelessInterfaceStatusDTO> GetFilteredWirelessInterfaceStatuses(FilteredProductItemRequestDTO request) => 
            _wirelessInterfaceBL.GetFilteredWirelessInterfaceStatusDTOs((Expression<Func<WirelessInterface, bool>>)(wi => wi.ProductId == request.ProductId));

        [HttpGet("BandwidthStatus")]
        [Authorize(Policy = "IsViewer")]
        public IEnumerable<BandwidthItemStatusDTO> GetBandwidthItemStatuses() => _wirelessInterfaceBL.GetAllBandwidthItemStatusDTOs();

        [HttpGet("BandwidthStatus/{id}")]
        [Authorize(Policy = "IsViewer")]
        public BandwidthItemStatusDTO GetBandwidthItemStatus(int id) => _wirelessInterfaceBL.GetBandwidthItemStatusDTO(id);

        /// <summary>
        /// Same product-only predicate as the status filter, applied to bandwidth status.
        /// </summary>
        [HttpPost("BandwidthStatus/filtered")]
        [Authorize(Policy = "IsViewer")]
        public IEnumerable<BandwidthItemStatusDTO> GetFilteredBandwidthItemStatuses(FilteredProductItemRequestDTO request) => 
            _wirelessInterfaceBL.GetFilteredBandwidthItemStatusDTOs((Expression<Func<WirelessInterface, bool>>)(wi => wi.ProductId == request.ProductId));

        [HttpGet("AssociatedClient/Status")]
        [Authorize(Policy = "IsViewer")]
        public IEnumerable<AssociatedClientStatusDTO> GetAssociatedClientStatusDTOs() => _wirelessInterfaceBL.GetAllAssociatedClientStatusDTOs();

        [HttpGet("{id}/AssociatedClient/Status")]
        [Authorize(Policy = "IsViewer")]
        public IEnumerable<AssociatedClientStatusDTO> GetAssociatedClientStatusDTOs(int id) => _wirelessInterfaceBL.GetAssociatedClientStatusDTOs(id);
    }
}
