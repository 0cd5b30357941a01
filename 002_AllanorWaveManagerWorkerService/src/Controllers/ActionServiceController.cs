/*
 * Exposes the worker's action operations as POST endpoints under api/ActionService. Each endpoint
 * hands its request body unchanged to the injected IActionService and returns that service's
 * result as the response. The controller keeps no state beyond the service reference set in the
 * constructor, so all behaviour and error handling live in the service.
 */
using Allanor.WaveManager.Communication.Data.InterServiceRequests;
using Allanor.WaveManager.Data.Operational.Actions;
using Allanor.WaveManager.WorkerService.Services.OperationalServices.ActionServices;
using Microsoft.AspNetCore.Mvc;

namespace Allanor.WaveManager.WorkerService.Controllers
{
    /// <summary>
    /// [controller] resolves to the class name without its Controller suffix. [ApiController] binds
    /// complex parameters from the JSON body and answers with 400 when model validation fails,
    /// before the action body runs.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class ActionServiceController : ControllerBase
    {
        private readonly IActionService _actionService;

        public ActionServiceController(IActionService actionService)
        {
            _actionService = actionService;
        }

        [HttpPost("UploadReferenceConfiguration")]
        public async Task<TActionResult<string>> UploadReferenceConfigurationAsync(UploadReferenceConfigurationInterServiceRequest request)
        {
            return await _actionService.UploadReferenceConfigurationAsync(request);
        }

        [HttpPost("GetCurrentWiFiScanData")]
        public async Task<TActionResult<List<WiFiScanItem>>> GetCurrentWiFiScanDataAsync(GetCurrentWiFiScanDataInterServiceRequest request)
        {
            return await _actionService.GetCurrentWiFiScanDataAsync(request);
        }

        /// <summary>
        /// Unlike the single-target actions, this returns a list of TActionResult values built by
        /// the service; the controller adds no aggregation of its own.
        /// </summary>
        [HttpPost("UpdateMultipleLedTrackingStatuses")]
        public async Task<List<TActionResult<object>>> UpdateMultipleLedTrackingStatusesAsync(UpdateMultipleLedTrackingStatusesInterServiceRequest request)
        {
            return await _actionService.UpdateMultipleLedTrackingStatusesAsync(request);
        }

        [HttpPost("RunPingTest")]
        public async Task<TActionResult<string>> RunPingTestAsync(RunPingTestInterServiceRequest request)
        {
            return await _actionService.RunPingTestAsync(request);
        }

        [HttpPost("RunTracerouteTest")]
        public async Task<TActionResult<string>> RunTracerouteTestAsync(RunTracerouteTestInterServiceRequest request)
        {
            return await _actionService.RunTracerouteTestAsync(request);
        }

        [HttpPost("RunBandwidthTest")]
        public async Task<TActionResult<string>> RunBandwidthTestAsync(RunBandwidthTestInterServiceRequest request)
        {
            return await _actionService.RunBandwidthTestAsync(request);
        }

        [HttpPost("RunDnsTest")]
        public async Task<TActionResult<string>> RunDnsTestAsync(RunDnsTestInterServiceRequest request)
        {
            return await _actionService.RunDnsTestAsync(request);
        }

        /// <summary>
        /// Takes the shared MultipleUpdateOperationInterServiceRequest type, also used by the
        /// collect and license batch operations, and likewise returns a list of results.
        /// </summary>
        [HttpPost("RebootMultipleProducts")]
        public async Task<List<TActionResult<object>>> RebootMultipleProductsAsync(MultipleUpdateOperationInterServiceRequest request)
        {
            return await _actionService.RebootMultipleProductsAsync(request);
        }
    }
}
