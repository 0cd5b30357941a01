/*
 * Contract for the service that runs actions: uploading a reference configuration, fetching Wi-Fi
 * scan data, updating LED tracking, ping, traceroute, bandwidth and DNS tests, and reboots. Each
 * call takes the ApplicationContext and a typed inter-service request, and resolves to a
 * TActionResult. The lifecycle members come from IOperationalServiceInterface.
 */
using Allanor.WaveManager.Communication.Data.InterServiceRequests;
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data.Operational.Actions;
using Allanor.WaveManager.Data.Operational.Contexts;

namespace Allanor.WaveManager.Server.Services.OperationalServiceInterfaces.ActionServiceInterfaces
{
    public interface IActionServiceInterface : IOperationalServiceInterface, IInterServiceHttpInterface
    {
        Task<TActionResult<string>> UploadReferenceConfigurationAsync(ApplicationContext applicationContext, UploadReferenceConfigurationInterServiceRequest request);
        Task<TActionResult<List<WiFiScanItem>>> GetCurrentWiFiScanDataAsync(ApplicationContext applicationContext, GetCurrentWiFiScanDataInterServiceRequest request);
        /// <summary>
        /// The batch calls, this one and the reboot, resolve to a list of results with object
        /// payloads instead of a single result.
        /// </summary>
        Task<List<TActionResult<object>>> UpdateMultipleLedTrackingStatusesAsync(ApplicationContext applicationContext, UpdateMultipleLedTrackingStatusesInterServiceRequest request);
        Task<TActionResult<string>> RunPingTestAsync(ApplicationContext applicationContext, RunPingTestInterServiceRequest request);
        Task<TActionResult<string>> RunTracerouteTestAsync(ApplicationContext applicationContext, RunTracerouteTestInterServiceRequest request);
        Task<TActionResult<string>> RunBandwidthTestAsync(ApplicationContext applicationContext, RunBandwidthTestInterServiceRequest request);
        Task<TActionResult<string>> RunDnsTestAsync(ApplicationContext applicationContext, RunDnsTestInterServiceRequest request);
        Task<List<TActionResult<object>>> RebootMultipleProductsAsync(ApplicationContext applicationContext, MultipleUpdateOperationInterServiceRequest request);
    }
}
