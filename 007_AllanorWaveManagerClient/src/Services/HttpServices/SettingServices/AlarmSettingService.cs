/*
 * Ties the alarm setting resource to the cached collection HTTP base, giving it the alarm DTO
 * type, the two signal types that go with it, and the route that GetApiUrl returns.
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
    public class AlarmSettingService : BaseCachedEnumerableHttpService<AlarmSettingDTO, AlarmSettingUpdatedServerSignal, AlarmSettingUpdatedWebAssemblySignal>
    {
        public static string API_URL { get { return "api/alarmsetting"; } }
        public AlarmSettingService(
            IHttpClientFactory http,
            SignalManager signalManager,
            ILogger<AlarmSettingService> logger)
            : base(http, signalManager, logger)
        {
        }
        /// <summary>
        /// Overrides the base's route hook with the static API_URL, so both give the same string.
        /// </summary>
        public override string GetApiUrl()
        {
            return API_URL;
        }
    }
}
