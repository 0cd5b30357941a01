/*
 * Accepts POST requests at api/UpdateService/IPAddress whose body describes local IP address
 * updates for several products. It hands the body to the injected UpdateBL and returns its
 * CreateMultipleOperationResponseDTO unchanged.
 */
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Updates;
using Allanor.WaveManager.WorkerService.Services.BusinessLogicServices;
using Microsoft.AspNetCore.Mvc;

namespace Allanor.WaveManager.WorkerService.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class UpdateServiceController : ControllerBase
    {
        /// <summary>
        /// The dependency is the concrete UpdateBL class rather than an interface, so the DI
        /// container must register UpdateBL itself.
        /// </summary>
        private readonly UpdateBL _updateService;

        public UpdateServiceController (UpdateBL updateService)
        {
            _updateService = updateService;
        }

        /// <summary>
        /// Create local IP address updates for multiple products
        /// </summary>
        [HttpPost("IPAddress")]
        public async Task<CreateMultipleOperationResponseDTO> CreateMultipleIPAddressUpdates ([FromBody] MultipleLocalIPAddressUpdateRequestDTO dto)
        {
            // With [ApiController], an invalid bound body yields an automatic 400 response before
            // this line runs.
            CreateMultipleOperationResponseDTO createResponse = await _updateService.CreateMultipleIPAdressUpdates (dto);
            return createResponse;
        }
    }
}
