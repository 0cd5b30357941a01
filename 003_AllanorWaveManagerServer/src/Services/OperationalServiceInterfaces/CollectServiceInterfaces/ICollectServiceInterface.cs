using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Communication.Data.InterServiceRequests;
using Allanor.WaveManager.Communication.Data.InterServiceResponses;
using Allanor.WaveManager.Communication.Services.InterServices;

namespace Allanor.WaveManager.Server.Services.OperationalServiceInterfaces.CollectServiceInterfaces;

/// <summary>
/// Interface defining the contract for Collect inter-service communication
/// </summary>
public interface ICollectServiceInterface : IOperationalServiceInterface, IInterServiceHttpInterface
{
    /// <summary>
    /// Handle changes to products catalog lists (inter-service communication)
    /// </summary>
    /// <param name="applicationContext">Application context</param>
    void HandleCatalogListChanges(ApplicationContext applicationContext);

    /// <summary>
    /// Handle changes to collect settings (inter-service communication)
    /// </summary>
    /// <param name="applicationContext">Application context</param>
    void HandleCollectSettingChanges(ApplicationContext applicationContext);
    
    /// <summary>
    /// Inter-service request to associate multiple products
    /// </summary>
    Task<AssociateMultipleProductsInterServiceResponse> AssociateMultipleProductsAsync(
        ApplicationContext applicationContext,
        AssociateMultipleProductsInterServiceRequest request);

    /// <summary>
    /// Inter-service request to associate discovered products after validation
    /// </summary>
    Task<AssociateMultipleProductsInterServiceResponse> AssociateDiscoveredProductsAsync(
        ApplicationContext applicationContext,
        AssociateDiscoveredProductsInterServiceRequest request);
    
    /// <summary>
    /// Inter-service request to validate multiple cached products
    /// </summary>
    Task<MultipleUpdateOperationInterServiceResponse> ValidateMultipleCacheProductsAsync(
        ApplicationContext applicationContext,
        MultipleUpdateOperationInterServiceRequest request);

    /// <summary>
    /// Inter-service request to remove multiple cached products by uid (detach)
    /// </summary>
    Task<MultipleUpdateOperationInterServiceResponse> RemoveMultipleCacheProductsAsync(
        ApplicationContext applicationContext,
        MultipleUpdateOperationInterServiceRequest request);
    
    /// <summary>
    /// Inter-service request to update GNSS status for cached product
    /// </summary>
    Task<UpdateOperationInterServiceResponse> UpdateCacheProductGnssStatusAsync(
        ApplicationContext applicationContext,
        UpdateProductGnssStatusInterServiceRequest request);
    
    /// <summary>
    /// Inter-service request to update element chart color
    /// </summary>
    Task<UpdateOperationInterServiceResponse> UpdateElementChartColorAsync(
        ApplicationContext applicationContext,
        UpdateProductItemChartColorInterServiceRequest request);
    
    /// <summary>
    /// Inter-service request to update wireless interface chart color
    /// </summary>
    Task<UpdateOperationInterServiceResponse> UpdateWirelessInterfaceChartColorAsync(
        ApplicationContext applicationContext,
        UpdateProductItemChartColorInterServiceRequest request);
    
    /// <summary>
    /// Inter-service request to update network interface chart color
    /// </summary>
    Task<UpdateOperationInterServiceResponse> UpdateNetworkInterfaceChartColorAsync(
        ApplicationContext applicationContext,
        UpdateProductItemChartColorInterServiceRequest request);
}
