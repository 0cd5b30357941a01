using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Allanor.WaveManager.Communication.Data.InterServiceRequests;
using Allanor.WaveManager.Data.Models;
using Allanor.WaveManager.Data.Operational.Contexts;
using Allanor.WaveManager.Data.Operational.DiscoveredProducts;
using Allanor.WaveManager.Server.Services.OperationalServiceInterfaces.DiscoveryServiceInterfaces;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using AutoMapper;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace Allanor.WaveManager.Server.Services.BusinessLogicServices
{
    /// <summary>
    /// DiscoveryBL is the business logic class which handles discovery operations
    /// </summary>
    public class DiscoveryBL : BaseWmServerBL
    {
        /// <summary>
        /// Supplies the already known products that are filtered out of discovery results.
        /// </summary>
        private readonly ProductBL _productBL;
        private readonly IDiscoveryServiceInterface _discoveryServiceInterface;
        /// <summary>
        /// Assigned in the constructor but not read anywhere in this class.
        /// </summary>
        private readonly int _filesTransferPort;

        /// <summary>
        /// Initializes a new instance of the DiscoveryBL class
        /// </summary>
        /// <param name="applicationContext">The application context to use for this instance</param>
        /// <param name="mapper">The object mapper to use for this instance</param>
        /// <param name="logger">The logger to use for this instance</param>
        /// <param name="localize">The string localizer for this instance</param>
        /// <param name="productBL">The product business logic to use for this instance</param>
        /// <param name="discoveryServiceInterface">The discovery service interface to use for this instance</param>
        /// <param name="configuration">The configuration to use for this instance</param>
        public DiscoveryBL(ApplicationContext applicationContext, IMapper mapper, ILogger<DiscoveryBL> logger, IStringLocalizer<DiscoveryBL> localize, ProductBL productBL, IDiscoveryServiceInterface discoveryServiceInterface, IConfiguration configuration) : base(applicationContext, mapper, logger, localize)
        {
            _productBL = productBL;
            _discoveryServiceInterface = discoveryServiceInterface;
            
            var requestUri = applicationContext.RequestScheme + "://" + applicationContext.RequestHost;
            _filesTransferPort = new Uri(requestUri).Port;
        }

        /// <summary>
        /// Get the discovered products among the network
        /// </summary>
        /// <param name="discoveryRequestDTO">discovery request</param>
        /// <returns>An IEnumerable of DiscoveredProductDTO</returns>
        public async Task<IEnumerable<DiscoveredProductDTO>> GetDiscoveredProductDTOsAsync(DiscoveryRequestDTO discoveryRequestDTO)
        {
            // Discovery mode and the IP range are passed through unchecked; the discovery service
            // is left to validate the range.
            var discoveredProducts = await _discoveryServiceInterface.GetDiscoveredProductsAsync(_applicationContext, new GetDiscoveredProductsInterServiceRequest()
            {
                DiscoveryMode = discoveryRequestDTO.DiscoveryMode,
                StartIPAddress = discoveryRequestDTO.StartIPAddress,
                EndIPAddress = discoveryRequestDTO.EndIPAddress
            });
            // Remove known products 
            var knownProductIds = _productBL.GetAllProducts().Select(x => x.Id.ToLower());
            // Removes, in place, every discovered product whose Id matches a known product. Only
            // new devices remain, and an empty result means none were found.
            discoveredProducts.RemoveAll(discoveredProduct => knownProductIds.Contains(discoveredProduct.Id.ToLower()));
            // The mapping is lazy and runs each time the caller enumerates the result.
            return discoveredProducts.Select(discoveredProduct => _mapper.Map<DiscoveredProductDTO>(discoveredProduct));
        }
    }
}
