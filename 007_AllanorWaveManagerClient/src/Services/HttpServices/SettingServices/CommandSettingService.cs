/*
 * Connects the command setting resource to the cached single-item HTTP base, together with its DTO
 * and its server and WebAssembly update signal types.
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
    public class CommandSettingService : BaseCachedUnitaryHttpService<CommandSettingDTO, CommandSettingUpdatedServerSignal, CommandSettingUpdatedWebAssemblySignal>
    {
        public static string API_URL { get { return "api/CommandSetting"; } }
        public CommandSettingService(
            IHttpClientFactory http,
            SignalManager signalManager,
            ILogger<CollectSettingService> logger)
            : base(http, signalManager, logger)
        {
        }
        /// <summary>
        /// Returns the static API_URL, so the base and any static caller use one route string,
        /// "api/CommandSetting".
        /// </summary>
        public override string GetApiUrl()
        {
            return API_URL;
        }
    }
}
