/*
 * Declares asynchronous retrieval of discovered products. The file transfer port is passed as a
 * separate argument alongside the inter-service request and is not part of it.
 */
using Allanor.WaveManager.Communication.Data.InterServiceRequests;
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data.Operational.DiscoveredProducts;

namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.DiscoveryServices
{
    public interface IDiscoveryService : IOperationalService, IInterServiceSignalListener
    {
        public Task<List<DiscoveredProduct>> GetDiscoveredProductsAsync (GetDiscoveredProductsInterServiceRequest request,
                                          int fileTransferPort
        );
    }
}
