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
    /// Class which represents the service associated with the Operational Setting entity
    /// </summary>
    public class OperationalSettingService : BaseCachedUnitaryHttpService<OperationalSettingDTO, OperationalSettingUpdatedServerSignal, OperationalSettingUpdatedWebAssemblySignal>
    {
        /// <summary>
        /// Relative path, resolved against the base address of the authenticated client; holds a
        /// single cached settings object.
        /// </summary>
        public static string API_URL => "api/operationalsetting";
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="http">http client to manipulate api</param>
        public OperationalSettingService(IHttpClientFactory http, SignalManager signalManager, ILogger<OperationalSettingService> logger)
        : base(http, signalManager, logger)
        {
        }


        /// <inheritdoc/>
        public override string GetApiUrl() { return API_URL; }

    }
}
