/*
 * Gives read-only HTTP access to network records under api/Network. Each action needs the IsViewer
 * policy, passes its arguments unchanged to the injected NetworkBL and returns that result as the
 * response.
 */
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Allanor.WaveManager.Server.Controllers
{
    [Route ("api/[controller]")]
    [ApiController]
    public class NetworkController : ControllerBase
    {
        private readonly Server.Services.BusinessLogicServices.NetworkBL _networkBL;

        public NetworkController(Server.Services.BusinessLogicServices.NetworkBL networkBL)
        {
            _networkBL = networkBL;
        }

        [HttpGet]
        [Authorize(Policy = "IsViewer")]
        public IEnumerable<NetworkDTO> GetAllNetworkDTOs()
        {
            return _networkBL.GetAllNetworkDTOs();
        }
        [HttpGet ("{id}")]
        [Authorize(Policy = "IsViewer")]
        public NetworkDTO GetNetworkDTO(int id)
        {
            return _networkBL.GetNetworkDTO(id);
        }

        /// <summary>
        /// This action uses POST, so the FilteredNetworkRequestDTO is bound from the request body;
        /// it only reads, so IsViewer is enough.
        /// </summary>
        [HttpPost("filtered")]
        [Authorize(Policy = "IsViewer")]
        public IEnumerable<NetworkDTO> GetFilteredNetworkDTOs(FilteredNetworkRequestDTO networkRequestDTO)
        {
            return _networkBL.GetFilteredNetworkDTOs(networkRequestDTO);
        }

    }
}
