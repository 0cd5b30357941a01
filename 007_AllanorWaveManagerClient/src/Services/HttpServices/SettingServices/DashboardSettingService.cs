/*
 * Exposes the dashboard settings as a cached collection through the enumerable HTTP base. The
 * class adds nothing but its type arguments and the route the base reads from GetApiUrl.
 */
using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.SignalR.ServerServiceToClientsSignals;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;

namespace Allanor.WaveManager.Client.Services.HttpServices.SettingServices
{
    public class DashboardSettingService : BaseCachedEnumerableHttpService<DashboardSettingDTO, DashboardSettingUpdatedServerSignal, DashboardSettingUpdatedWebAssemblySignal>
    {
        public static string API_URL { get { return "api/dashboardsetting"; } }
        public DashboardSettingService(
            IHttpClientFactory http,
            SignalManager signalManager,
            ILogger<DashboardSettingService> logger)
            : base(http, signalManager, logger)

        {
        }
        /// <summary>
        /// This is the same string as the static API_URL, which callers can read without an
        /// instance.
        /// </summary>
        public override string GetApiUrl()
        {
            return API_URL;
        }
    }
}
