/*
 * Points the base class's enumerable product-item HTTP operations, typed to NetworkInterfaceDTO,
 * at the api/networkInterface endpoint.
 */
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Microsoft.Extensions.Logging;

namespace Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices
{
    public class NetworkInterfaceService : BaseOnDemandEnumerableProductItemHttpService<NetworkInterfaceDTO>
    {
        public static string API_URL { get { return "api/networkInterface"; } }
        public NetworkInterfaceService(IHttpClientFactory http, ILogger<NetworkInterfaceService> logger)
            : base(http, logger) { }

        /// <summary>
        /// The base class builds its requests from this route, so changing API_URL redirects every
        /// network interface call.
        /// </summary>
        public override string GetApiUrl()
        {
            return API_URL;
        }
    }

}
