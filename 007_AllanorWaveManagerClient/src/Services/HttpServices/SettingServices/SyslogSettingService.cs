using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.SignalR.ServerServiceToClientsSignals;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Blazored.LocalStorage;
using Microsoft.Extensions.Logging;
using System.Net.Http;

namespace Allanor.WaveManager.Client.Services.HttpServices.SettingServices
{
    /// <summary>
    /// Class which represents the service associated with the Syslog Setting entity
    /// </summary>
    public class SyslogSettingService : BaseCachedUnitaryHttpService<SyslogSettingDTO, SyslogSettingUpdatedServerSignal, SyslogSettingUpdatedWebAssemblySignal>
    {
        /// <summary>
        /// Relative path for the single syslog settings object, cached and refreshed by the unitary
        /// base service.
        /// </summary>
        public static string API_URL => "api/syslogsetting";
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="http">http client to manipulate api</param>
        public SyslogSettingService(IHttpClientFactory http, SignalManager signalManager, ILogger<SyslogSettingService> logger)
        : base(http, signalManager, logger)
        {
        }


        /// <inheritdoc/>
        public override string GetApiUrl() { return API_URL; }

    }
}
