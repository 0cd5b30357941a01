/*
 * Serves api/DiscoveryService/GetDiscoveredProducts. It forwards the request, together with the
 * local port the HTTP connection arrived on, to the injected IDiscoveryService and returns the
 * discovered product list.
 */
using Allanor.WaveManager.Communication.Data.InterServiceRequests;
using Allanor.WaveManager.Data.Operational.DiscoveredProducts;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.DiscoveryServices;
using Microsoft.AspNetCore.Mvc;

namespace Allanor.WaveManager.WorkerService.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class DiscoveryServiceController : ControllerBase
    {
        #region Private variables
        private readonly IDiscoveryService _discoveryService;
        #endregion Private variables

        #region Constructor
        public DiscoveryServiceController(IDiscoveryService discoveryService)
        {
            _discoveryService = discoveryService;
        }

        #endregion

        [HttpPost("GetDiscoveredProducts")]
        public async Task<List<DiscoveredProduct>> GetDiscoveredProductsAsync(GetDiscoveredProductsInterServiceRequest request)
        {
            // LocalPort is the server-side port of this connection, so the value passed on depends
            // on which listening endpoint the caller reached.
            var grpcPort = HttpContext.Connection.LocalPort;
            return await _discoveryService.GetDiscoveredProductsAsync(request, grpcPort);
        }
    }
}
