/*
 * Declares the discovery service contract, which adds to the operational-service and inter-service
 * HTTP interfaces one asynchronous query for discovered products.
 */
using Allanor.WaveManager.Communication.Services.InterServices;
using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Data.Operational.DiscoveredProducts;
using Allanor.WaveManager.Communication.Data.InterServiceRequests;

namespace Allanor.WaveManager.Server.Services.OperationalServiceInterfaces.DiscoveryServiceInterfaces
{
    public interface IDiscoveryServiceInterface : IOperationalServiceInterface, IInterServiceHttpInterface
    {
        /// <summary>
        /// Takes an inter-service request object as well as the application context, and yields the
        /// products as a list.
        /// </summary>
        Task<List<DiscoveredProduct>> GetDiscoveredProductsAsync(ApplicationContext applicationContext, GetDiscoveredProductsInterServiceRequest request);
    }
}
