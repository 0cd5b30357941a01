/*
 * Points the base class's enumerable product-item HTTP operations, typed to GnssElementDTO, at the
 * api/element/gnss endpoint.
 */
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Microsoft.Extensions.Logging;

namespace Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices
{
   public class GnssElementService : BaseOnDemandEnumerableProductItemHttpService<GnssElementDTO>
    {
        public static string API_URL { get { return "api/element/gnss"; } }
        public GnssElementService(IHttpClientFactory http, ILogger<GnssElementService> logger)
            : base(http, logger) { }

        /// <summary>
        /// The route sits under api/element, so it must stay distinct from the plain element
        /// endpoint.
        /// </summary>
        public override string GetApiUrl()
        {
            return API_URL;
        }
    }
    
}
