/*
 * Exposes network interface data and status through NetworkInterfaceBL. Reads and filters need the
 * IsViewer policy, and changing the chart colour needs IsEditor. Most actions return the business
 * layer's result directly. Only the single-interface lookup turns a null into a 404, and the
 * filtered status call builds its own predicate.
 */
using Allanor.WaveManager.Server.Services.BusinessLogicServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.DTO.Status;
using Allanor.WaveManager.Shared.DTO.Tools;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Server.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class NetworkInterfaceController(NetworkInterfaceBL networkInterfaceBL) : ControllerBase
    {
        // Fields
        private readonly NetworkInterfaceBL _networkInterfaceBL = networkInterfaceBL;


        /// <summary>
        /// Known NetworkInterface Controller Endpoints
        /// </summary>
        /// <returns></returns>
        #region HttpGets
        [HttpGet()]
        [Authorize(Policy = "IsViewer")]
        public IEnumerable<NetworkInterfaceDTO> GetAllNetworkDTOs()
        {
            return _networkInterfaceBL.GetAllNetworkInterfaceDTOs();
        }


        /// <summary>
        /// GET Status is a literal segment and takes precedence over this {id} template, so that
        /// request reaches the status list action instead.
        /// </summary>
        [HttpGet("{id}")]
        [Authorize(Policy = "IsViewer")]
        public IActionResult GetNetworkInterfaceDTO(int id)
        {
            NetworkInterfaceDTO? networkInterfaceDTO = _networkInterfaceBL.GetNetworkInterfaceDTO(id);
            // A null means no interface has that id, and the caller gets 404; a found interface
            // returns 200 with the DTO.
            if (networkInterfaceDTO == null)
            {
                return NotFound();
            }

            return Ok(networkInterfaceDTO);
        }
        #endregion


        /// <summary>
        /// Other NetworkInterface Controller Endpoints
        /// </summary>
        /// <returns></returns>
        #region HttpPosts and HttpPuts
        [HttpPost("filtered")]
        [Authorize(Policy = "IsViewer")]
        public IEnumerable<NetworkInterfaceDTO> GetFilteredNetworkDTOs(FilteredProductItemRequestDTO networkInterfaceRequestDTO)
        {
            // The whole filter DTO goes to the business layer, unlike the status filter below,
            // which reads only ProductId.
            return _networkInterfaceBL.GetFilteredNetworkInterfaceDTOs(networkInterfaceRequestDTO);
        }


        [HttpPut("chartColor")]
        [Authorize(Policy = "IsEditor")]
        public async Task<UpdateOperationResponseDTO> UpdateChartColorAsync(ChartColorUpdateRequestDTO chartColorRequestDTO)
        {
            // Only Id and ChartColor are taken from the request DTO.
            return await _networkInterfaceBL.UpdateChartColorAsync(chartColorRequestDTO.Id, chartColorRequestDTO.ChartColor);
        }


        [HttpGet("Status")]
        [Authorize(Policy = "IsViewer")]
        public IEnumerable<NetworkInterfaceStatusDTO> GetNetworkInterfaceStatuses()
        {
            return _networkInterfaceBL.GetAllNetworkInterfaceStatusDTOs();
        }


        [HttpGet("Status/{id}")]
        [Authorize(Policy = "IsViewer")]
        public NetworkInterfaceStatusDTO GetNetworkInterfaceStatus(int id)
        {
            // There is no null check here: whatever the business layer returns is sent as is,
            // unlike the 404 handling in the lookup by id.
            return _networkInterfaceBL.GetNetworkInterfaceStatusDTO(id);
        }


        [HttpPost("Status/filtered")]
        [Authorize(Policy = "IsViewer")]
        public IEnumerable<NetworkInterfaceStatusDTO> GetFilteredNetworkInterfaceStatuses(FilteredProductItemRequestDTO request)
        {
            // The predicate is built here and compares only ProductId; with ProductId 5, only
            // statuses whose ProductId is 5 are returned.
            return _networkInterfaceBL.GetFilteredNetworkInterfaceStatusDTOs(ni => ni.ProductId == request.ProductId);
        }
        #endregion
    }
}
