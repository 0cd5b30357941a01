/*
 * Declares the license service contract: asynchronous operations that activate one license,
 * activate or deactivate licenses for several products at once, and fetch a unique machine id,
 * each given the application context.
 */
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Communication.Data.InterServiceRequests;
using Allanor.WaveManager.Communication.Data.InterServiceResponses;

namespace Allanor.WaveManager.Server.Services.OperationalServiceInterfaces.LicenseServiceInterfaces
{
    public interface ILicenseServiceInterface : IOperationalServiceInterface, IInterServiceHttpInterface
    {
        Task<UpdateOperationInterServiceResponse> ActivateLicenseAsync(ApplicationContext applicationContext, ActivateLicenseInterServiceRequest request);
        /// <summary>
        /// Despite lacking the Async suffix, this and the deactivation method return tasks and must
        /// be awaited like ActivateLicenseAsync.
        /// </summary>
        Task<MultipleUpdateOperationInterServiceResponse> ActivateMultipleProductLicenses(ApplicationContext applicationContext, ActivateMultipleProductLicensesInterServiceRequest request);
        /// <summary>
        /// Deactivation takes the general multiple update request type, not a license-specific
        /// request.
        /// </summary>
        Task<MultipleUpdateOperationInterServiceResponse> DeactivateMultipleProductLicenses(ApplicationContext applicationContext, MultipleUpdateOperationInterServiceRequest request);
        /// <summary>
        /// Needs only the application context, with no request object.
        /// </summary>
        Task<UniqueMachineIdInterServiceResponse> GetUniqueMachineIdAsync(ApplicationContext applicationContext);
    }
}
