/*
 * Points the base class's enumerable product-item HTTP operations, typed to ElementDTO, at the
 * api/element endpoint.
 */
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Microsoft.Extensions.Logging;

namespace Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices
{
    public class ElementService : BaseOnDemandEnumerableProductItemHttpService<ElementDTO>
    {
        public static string API_URL { get { return "api/element"; } }
        public ElementService(IHttpClientFactory http, ILogger<ElementService> logger)
            : base(http, logger) { }

        /// <summary>
        /// The base class builds its requests from this route, so changing API_URL redirects every
        /// element call.
        /// </summary>
        public override string GetApiUrl()
        {
            return API_URL;
        }
    }

}
