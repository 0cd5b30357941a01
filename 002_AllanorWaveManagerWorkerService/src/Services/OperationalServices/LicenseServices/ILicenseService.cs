/*
 * Declares the license service's per-product queries, such as feature authorization, license level
 * and licensed data size, along with its asynchronous activation and deactivation calls. It joins
 * the operational lifecycle but, unlike the other services here, does not listen for inter-service
 * signals.
 */
using Allanor.WaveManager.Communication.Data.InterServiceRequests;
using Allanor.WaveManager.Communication.Data.InterServiceResponses;
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.LicenseServices
{
    public interface ILicenseService : IOperationalService
    {
        bool IsAuthorized (string productId, ELicensedFeature feature);

        ELicenseLevel GetProductLicenseLevel (string productId);

        long GetProductLicensiedBigDataSize_B (string productId);

        /// <summary>
        /// Both interval parameters are in seconds, and the bool result reports whether that
        /// sampling and output pair is valid.
        /// </summary>
        bool HandleAndGetLicenseStatusSettingValidity (string productId, int samplingInterval_S, int outputInterval_S);

        Task<UpdateOperationInterServiceResponse> ActivateLicenseAsync (ActivateLicenseInterServiceRequest request);

        Task<MultipleUpdateOperationInterServiceResponse> ActivateMultipleProductLicensesAsync (ActivateMultipleProductLicensesInterServiceRequest request);

        Task<MultipleUpdateOperationInterServiceResponse> DeactivateMultipleProductLicensesAsync (MultipleUpdateOperationInterServiceRequest request);

        Task ActivatePendingProductLicensesAsync ();

        public void PrepareProductDeletion (string productId);

        public string GetUniqueMachineId ();
    }
}
