/*
 * Maps the collect operations to POST endpoints under api/CollectService, handing each request
 * body straight to the injected ICollectService and returning its response. The product
 * association and cache removal calls are awaited. Cache validation, GNSS status and chart colour
 * updates run synchronously and return their response directly. The controller holds no state
 * beyond the service reference.
 */
using Allanor.WaveManager.Communication.Data.InterServiceRequests;
using Allanor.WaveManager.Communication.Data.InterServiceResponses;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.CollectServices;
using Microsoft.AspNetCore.Mvc;

namespace Allanor.WaveManager.WorkerService.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class CollectServiceController : ControllerBase
    {
        #region Private variables

        private readonly ICollectService _collectService;

        #endregion Private variables

        #region Constructor

        public CollectServiceController(ICollectService collectService)
        {
            _collectService = collectService;
        }

        #endregion

        [HttpPost("AssociateMultipleProducts")]
        public async Task<AssociateMultipleProductsInterServiceResponse> AssociateMultipleProductsAsync(AssociateMultipleProductsInterServiceRequest request)
        {
            return await _collectService.AssociateMultipleProductsAsync(request);
        }

        /// <summary>
        /// Shares the response type of AssociateMultipleProducts but takes a discovered-products
        /// request as input, so callers can read both results the same way.
        /// </summary>
        [HttpPost("AssociateDiscoveredProducts")]
        public async Task<AssociateMultipleProductsInterServiceResponse> AssociateDiscoveredProductsAsync(AssociateDiscoveredProductsInterServiceRequest request)
        {
            return await _collectService.AssociateDiscoveredProductsAsync(request);
        }

        /// <summary>
        /// Synchronous: the service result is returned without an await, so the request thread is
        /// held for the whole validation.
        /// </summary>
        [HttpPost("ValidateMultipleCacheProducts")]
        public MultipleUpdateOperationInterServiceResponse ValidateMultipleCacheProducts(MultipleUpdateOperationInterServiceRequest request)
        {
            return _collectService.ValidateMultipleCacheProducts(request);
        }

        [HttpPost("RemoveMultipleCacheProducts")]
        public async Task<MultipleUpdateOperationInterServiceResponse> RemoveMultipleCacheProductsAsync(MultipleUpdateOperationInterServiceRequest request)
        {
            return await _collectService.RemoveMultipleCacheProductsAsync(request);
        }

        [HttpPost("UpdateCacheProductGnssStatus")]
        public UpdateOperationInterServiceResponse UpdateCacheProductGnssStatus(UpdateProductGnssStatusInterServiceRequest request)
        {
            return _collectService.UpdateCacheProductGnssStatus(request);
        }

        /// <summary>
        /// The three chart colour endpoints accept the same
        /// UpdateProductItemChartColorInterServiceRequest. They differ only in which service method
        /// receives it: element, wireless interface or network interface.
        /// </summary>
        [HttpPost("UpdateElementChartColor")]
        public UpdateOperationInterServiceResponse UpdateElementChartColor(UpdateProductItemChartColorInterServiceRequest request)
        {
            return _collectService.UpdateElementChartColor(request);
        }

        [HttpPost("UpdateWirelessInterfaceChartColor")]
        public UpdateOperationInterServiceResponse UpdateWirelessInterfaceChartColor(UpdateProductItemChartColorInterServiceRequest request)
        {
            return _collectService.UpdateWirelessInterfaceChartColor(request);
        }

        [HttpPost("UpdateNetworkInterfaceChartColor")]
        public UpdateOperationInterServiceResponse UpdateNetworkInterfaceChartColor(UpdateProductItemChartColorInterServiceRequest request)
        {
            return _collectService.UpdateNetworkInterfaceChartColor(request);
        }
    }
}
