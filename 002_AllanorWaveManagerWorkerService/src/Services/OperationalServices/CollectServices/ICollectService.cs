/*
 * Declares the collect service's surface: product lookup and reachability by id, and association
 * of listed or discovered products. It also covers configuration and storage rechecks, control of
 * roaming and syslog collection, and edits to cached product data. The service joins the shared
 * operational lifecycle and listens for inter-service signals.
 */
using Allanor.WaveManager.Communication.Data.InterServiceRequests;
using Allanor.WaveManager.Communication.Data.InterServiceResponses;
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Models.HighVolumeDataCollectionOptions;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.CollectServices
{
    public interface ICollectService : IOperationalService, IInterServiceSignalListener
    {
        /// <summary>
        /// The return type is nullable, so callers must handle a missing product for an id.
        /// </summary>
        public Product? GetProduct (string productId);

        public Task<AssociateMultipleProductsInterServiceResponse> AssociateMultipleProductsAsync (AssociateMultipleProductsInterServiceRequest request);

        public Task<AssociateMultipleProductsInterServiceResponse> AssociateDiscoveredProductsAsync (AssociateDiscoveredProductsInterServiceRequest request);

        public bool IsProductReachable (string productId);

        public void RecheckProductConfigurationStates (List<string> productIds);

        public void RecheckProductStorages (List<string> productIds);

        public bool IsProductHighVolumeDataCollectionActivationAuthorized (string productId);

        public void HandleProductRoamingCollectionChanges (
            string productId, EState roamingCollectionState,
            RoamingCollectionOptions roamingCollectionOptions, DateTime? roamingEndDateTime_Utc,
            string username);

        /// <summary>
        /// This mirrors the roaming handler: a state, its options, a nullable UTC end time and the
        /// acting username.
        /// </summary>
        public void HandleProductSyslogCollectionChanges (
            string productId, EState syslogCollectionState,
            SyslogCollectionOptions syslogCollectionOptions, DateTime? syslogEndDateTime_Utc,
            string username);

        /// <summary>
        /// Validation is synchronous while removal is asynchronous, and both share the same
        /// multi-product request and response types.
        /// </summary>
        public MultipleUpdateOperationInterServiceResponse ValidateMultipleCacheProducts (MultipleUpdateOperationInterServiceRequest request);

        public Task<MultipleUpdateOperationInterServiceResponse> RemoveMultipleCacheProductsAsync (MultipleUpdateOperationInterServiceRequest request);

        public UpdateOperationInterServiceResponse UpdateCacheProductGnssStatus(UpdateProductGnssStatusInterServiceRequest request);

        /// <summary>
        /// The element, wireless interface and network interface color setters take the same
        /// request type and differ only in the product item they target.
        /// </summary>
        public UpdateOperationInterServiceResponse UpdateElementChartColor (UpdateProductItemChartColorInterServiceRequest request);

        public UpdateOperationInterServiceResponse UpdateWirelessInterfaceChartColor (UpdateProductItemChartColorInterServiceRequest request);

        public UpdateOperationInterServiceResponse UpdateNetworkInterfaceChartColor (UpdateProductItemChartColorInterServiceRequest request);

        public void ResetProductLicensiedData (List<string> productIds);
    }
}
