/*
 * Binds the account setting resource to the cached single-item HTTP base. The generic arguments
 * choose the DTO and the server and WebAssembly signal types, and GetApiUrl supplies the route the
 * base uses.
 */
using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Client.Tools;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.SignalR.ServerServiceToClientsSignals;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;

namespace Allanor.WaveManager.Client.Services.HttpServices.SettingServices
{
    public class AdvancedAccountSettingService : BaseCachedUnitaryHttpService<AccountSettingDTO, AccountSettingUpdatedServerSignal, AccountSettingUpdatedWebAssemblySignal>
    {
        /// <summary>
        /// Because it is static, it can be read without an instance; GetApiUrl returns the same
        /// value.
        /// </summary>
        public static string API_URL { get { return "api/accountsetting"; } }
        public AdvancedAccountSettingService(
            IHttpClientFactory http,
            SignalManager signalManager,
            ILogger<AdvancedAccountSettingService> logger)
            : base(http, signalManager, logger)
        {

        }

        public override string GetApiUrl()
        {
            return API_URL;
        }
    }
}
