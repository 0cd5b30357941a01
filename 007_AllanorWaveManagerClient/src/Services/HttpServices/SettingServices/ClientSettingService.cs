/*
 * Serves the client setting as one cached item over the route from GetApiUrl, and maps product
 * states and product configuration states to icon classes and colors for display. The icon helpers
 * are fixed tables. The color helpers read their colors from a ClientSettingDTO the caller passes
 * in, so they need a loaded setting and return whatever strings it holds.
 */
using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Shared.DTO.Settings;
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.SignalR.ServerServiceToClientsSignals;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;

namespace Allanor.WaveManager.Client.Services.HttpServices.SettingServices
{
    public class ClientSettingService : BaseCachedUnitaryHttpService<ClientSettingDTO, ClientSettingUpdatedServerSignal, ClientSettingUpdatedWebAssemblySignal>
    {
        public static string API_URL { get { return "api/clientsetting"; } }
        public ClientSettingService(
            IHttpClientFactory http,
            SignalManager signalManager,
            ILogger<ClientSettingService> logger)
            : base(http, signalManager, logger)
        {

        }

        public override string GetApiUrl()
        {
            return API_URL;
        }
        /// <summary>
        /// Online, Unreachable and Waiting share one lightbulb icon, so the icon alone does not
        /// tell them apart; the color helper does that. Any other state gives an empty class
        /// string.
        /// </summary>
        internal static string GetProductStateIcon(EProductState state)
        {
            switch (state)
            {
                case EProductState.Online:
                case EProductState.Unreachable:
                case EProductState.Waiting: return "fas fa-lightbulb";
                default: return "";
            }
        }
        /// <summary>
        /// Looks the color up in the given setting, so the argument must not be null for the three
        /// known states. Example: Unreachable returns the setting's UnreachableColor, while a state
        /// outside the three cases returns gray "#808080" without reading the setting at all.
        /// </summary>
        internal static string GetProductStateColor(ClientSettingDTO currentClientSettingDTO, EProductState state)
        {
            switch (state)
            {
                case EProductState.Online:
                    return currentClientSettingDTO.OnlineColor;
                case EProductState.Waiting:
                    return currentClientSettingDTO.WaitingForConnectionColor;
                case EProductState.Unreachable:
                    return currentClientSettingDTO.UnreachableColor;
                default:
                    return "#808080";
            }
        }
        /// <summary>
        /// Each known configuration state gets a large-size icon class; any other state gives an
        /// empty class string.
        /// </summary>
        internal static string GetProductConfigurationStateIcon(EProductConfigurationState state)
        {
            switch (state)
            {
                case EProductConfigurationState.Valid: return "fa fa-lg fa-check-circle";
                case EProductConfigurationState.MissingAllowedCountry: return "fa fa-lg fa-sync-alt";
                case EProductConfigurationState.MissingRegulatoryDatabaseFile: return "fa fa-lg fa-exclamation-triangle";
                default: return "";
            }
        }
        /// <summary>
        /// Unlike GetProductStateColor, the fallback here is an empty string, not gray.
        /// MissingAllowedCountry maps to ConfiguredColor, not to a color of its own.
        /// </summary>
        internal static string GetProductConfigurationStateColor(ClientSettingDTO currentClientSettingDTO, EProductConfigurationState state)
        {
            switch (state)
            {
                case EProductConfigurationState.Valid:
                    return currentClientSettingDTO.ValidColor;
                case EProductConfigurationState.MissingAllowedCountry:
                    return currentClientSettingDTO.ConfiguredColor;
                case EProductConfigurationState.MissingRegulatoryDatabaseFile:
                    return currentClientSettingDTO.WarningColor;
                default:
                    return "";
            }
        }
    }
}
