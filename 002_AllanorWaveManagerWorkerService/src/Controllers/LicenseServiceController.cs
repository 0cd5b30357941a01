/*
 * Exposes the license operations under api/LicenseService, each a direct call into the injected
 * ILicenseService. A GET returns the machine identifier, and POSTs activate the installation
 * license and activate or deactivate licenses on multiple products. The controller keeps no state
 * and adds no checks of its own.
 */
using Allanor.WaveManager.Communication.Data.InterServiceRequests;
using Allanor.WaveManager.Communication.Data.InterServiceResponses;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.LicenseServices;
using Microsoft.AspNetCore.Mvc;

namespace Allanor.WaveManager.WorkerService.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class LicenseServiceController : ControllerBase
    {
        #region Private variables
        private readonly ILicenseService _licenseService;
        #endregion Private variables

        #region Constructor
        public LicenseServiceController(ILicenseService licenseService)
        {
            _licenseService = licenseService;
        }
        #endregion

        /// <summary>
        /// Takes no input; the string from the service is written straight to the response body.
        /// </summary>
        [HttpGet("GetUniqueMachineId")]
        public string GetUniqueMachineId()
        {
            return _licenseService.GetUniqueMachineId();
        }

        [HttpPost("ActivateLicense")]
        public async Task<UpdateOperationInterServiceResponse> ActivateLicenseAsync(ActivateLicenseInterServiceRequest request)
        {
            return await _licenseService.ActivateLicenseAsync(request);
        }

        [HttpPost("ActivateMultipleProductLicenses")]
        public async Task<MultipleUpdateOperationInterServiceResponse> ActivateMultipleProductLicensesAsync(ActivateMultipleProductLicensesInterServiceRequest request)
        {
            return await _licenseService.ActivateMultipleProductLicensesAsync(request);
        }

        /// <summary>
        /// Deactivation takes the generic multiple-update request, unlike activation, which uses
        /// ActivateMultipleProductLicensesInterServiceRequest.
        /// </summary>
        [HttpPost("DeactivateMultipleProductLicenses")]
        public async Task<MultipleUpdateOperationInterServiceResponse> DeactivateMultipleProductLicensesAsync(MultipleUpdateOperationInterServiceRequest request)
        {
            return await _licenseService.DeactivateMultipleProductLicensesAsync(request);
        }
    }
}
