/*
 * Binds the generic product-item service to WirelessElementDTO and the api/element/wireless route.
 * This class adds no request methods of its own and only supplies the route through GetApiUrl.
 */
using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.SignalR.ServerServiceToClientsSignals;
using Allanor.WaveManager.Shared.DTO.Firmwares;
using Allanor.WaveManager.Shared.DTO.Licenses;
using Allanor.WaveManager.Shared.DTO.Logging;
using Allanor.WaveManager.Shared.DTO.Tools;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.DTO.Records;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Microsoft.AspNetCore.Components.Forms;
using System.Text.Json;
using System.Net.Http.Json;

namespace Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices
{
    public class WirelessElementService : BaseOnDemandEnumerableProductItemHttpService<WirelessElementDTO>
    {
        public static string API_URL { get; } = $"api/element/wireless";

        public WirelessElementService(IHttpClientFactory http, SignalManager signalManager, Microsoft.Extensions.Logging.ILogger<WirelessElementService> logger) : base(http, logger)
        {

        }

        /// <summary>
        /// Returns API_URL as the route for this service, so anything in the base class that asks
        /// GetApiUrl for the route targets api/element/wireless.
        /// </summary>
        public override string GetApiUrl()
        {
            return API_URL;
        }

    }
}
