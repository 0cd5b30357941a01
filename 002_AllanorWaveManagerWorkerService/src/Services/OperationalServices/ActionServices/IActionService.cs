/*
 * Declares the asynchronous product actions the worker performs for other services, such as
 * reference configuration upload, Wi-Fi scan retrieval, LED tracking updates, network diagnostics
 * and reboots. Each action takes its own inter-service request type and returns TActionResult
 * values. The service also follows the shared operational lifecycle and listens for inter-service
 * signals.
 */
using Allanor.WaveManager.Communication.Data.InterServiceRequests;
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data.Operational.Actions;

namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.ActionServices
{
    public interface IActionService : IOperationalService, IInterServiceSignalListener
    {
        public Task<TActionResult<string>> UploadReferenceConfigurationAsync (UploadReferenceConfigurationInterServiceRequest request);

        public Task<TActionResult<List<WiFiScanItem>>> GetCurrentWiFiScanDataAsync (GetCurrentWiFiScanDataInterServiceRequest request);

        /// <summary>
        /// Multi-product calls return a list of TActionResult&lt;object&gt;, so callers inspect the
        /// entries instead of a single overall result.
        /// </summary>
        public Task<List<TActionResult<object>>> UpdateMultipleLedTrackingStatusesAsync (UpdateMultipleLedTrackingStatusesInterServiceRequest request);

        public Task<TActionResult<string>> RunPingTestAsync (RunPingTestInterServiceRequest request);

        public Task<TActionResult<string>> RunTracerouteTestAsync (RunTracerouteTestInterServiceRequest request);

        public Task<TActionResult<string>> RunBandwidthTestAsync (RunBandwidthTestInterServiceRequest request);

        public Task<TActionResult<string>> RunDnsTestAsync (RunDnsTestInterServiceRequest request);

        public Task<List<TActionResult<object>>> RebootMultipleProductsAsync (MultipleUpdateOperationInterServiceRequest request);
    }
}
