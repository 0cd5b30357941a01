/*
 * Update service for configuration files. It posts a request DTO to the API's ConfigurationFile
 * endpoint with an authenticated client and returns the parsed operation response. When the status
 * code is not a success, it returns null.
 */
using Allanor.WaveManager.Client.Components.SharedComponents;
using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Updates;
using Allanor.WaveManager.Shared.Extensions;
using System.Net.Http.Json;
using System.Reflection.Metadata;
using System.Text.Json;
using System.Web;

namespace Allanor.WaveManager.Client.Services.HttpServices.UpdateServices;

public class ConfigurationFileUpdateService : UpdateService
{
    public ConfigurationFileUpdateService(
        IHttpClientFactory Http,
        SignalManager signalManager,
        ILogger<UpdateService> logger) : base(Http, signalManager, logger)
    {
    }

    /// <summary>
    /// Overridden with an empty body, so hub connection changes trigger nothing in this service.
    /// </summary>
    public override async void OnHubConnectionUpdated(object? sender, EventArgs e)
    {
    }

    /// <summary>
    /// Send the request to the api to create the configuration file updates.
    /// </summary>
    public async Task<CreateMultipleOperationResponseDTO> CreateConfigurationFileUpdatesAPI(SharedConfigurationFileUpdateRequestDTO dto)
    {
        // The URL is GetApiUrl() followed by "/ConfigurationFile", and the DTO is sent as a JSON
        // body.
        var response = await _http.GetClientWithAuth().PostAsJsonAsync(GetApiUrl() + "/ConfigurationFile", dto);
        if (response.IsSuccessStatusCode)
        {
            return await response.Content.ReadFromJsonAsync<CreateMultipleOperationResponseDTO>();
        }
        // Non-success responses give null, so callers must check the result before using it.
        return null;
    }
}
