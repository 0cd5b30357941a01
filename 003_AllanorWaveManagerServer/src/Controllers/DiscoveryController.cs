/*
 * Exposes one POST endpoint, restricted to the IsEditor policy, that passes a discovery request
 * straight to DiscoveryBL and returns the products it reports as discovered; the controller holds
 * no state beyond that injected service.
 */
using Allanor.WaveManager.Server.Services.BusinessLogicServices;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Allanor.WaveManager.Server.Controllers;

[Route("api/[controller]")]
[ApiController]
public class DiscoveryController(DiscoveryBL discoveryBL) : ControllerBase
{
    private readonly DiscoveryBL _discoveryBL = discoveryBL;

    [HttpPost]
    [Authorize(Policy = "IsEditor")]
    public async Task<IEnumerable<DiscoveredProductDTO>> GetDiscoveredProductDTOs(DiscoveryRequestDTO discoveryRequestDTO)
    {
        IEnumerable<DiscoveredProductDTO> discoveredProducts = await _discoveryBL.GetDiscoveredProductDTOsAsync(discoveryRequestDTO);

        return discoveredProducts;
    }
}
