/*
 * Gets notification list handling from its base service and adds two calls that mark notifications
 * as read on the server. Both send a PUT to a close route under the notification endpoint with the
 * authenticated client and read back an update-multiple result. A non-success status returns null
 * instead of throwing.
 */
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.Multiple;
using Allanor.WaveManager.Shared.DTO.Notifications;
using Allanor.WaveManager.Client.Services.SignalServices;
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using Allanor.WaveManager.Shared.SignalR.ServerServiceToClientsSignals;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Allanor.WaveManager.Shared.Extensions;

namespace Allanor.WaveManager.Client.Services.HttpServices.NotificationServices;

public class NotificationService : BaseCachedEnumerableHttpService<NotificationDTO, NotificationUpdatedServerSignal, NotificationUpdatedWebAssemblySignal>
{
    public static string API_URL => "api/notification";

    public NotificationService(IHttpClientFactory http, SignalManager signalManager, ILogger<NotificationService> logger) 
        : base(http, signalManager, logger) { }

    public override string GetApiUrl() => API_URL;


    public async Task<UpdateMultipleOperationResponseDTO?> MarkAsReadAllNotificationsAPI()
    {
        // The JSON body is the literal 0 and carries no notification ids, so the close route alone
        // decides the scope.
        var response = await _http.GetClientWithAuth().PutAsJsonAsync($"{GetApiUrl()}/close", 0);
        if (response.IsSuccessStatusCode)
            return await response.Content.ReadFromJsonAsync<UpdateMultipleOperationResponseDTO>();
        else
            return null;
    }

    public async Task<UpdateMultipleOperationResponseDTO?> MarkAsReadMultipleNotificationsAPI(string[] notificationIds)
    {
        // The ids are wrapped as given. An empty array is still sent to the server.
        var dto = new MultipleItemRequestDTO() { ItemIds = notificationIds };
        var response = await _http.GetClientWithAuth().PutAsJsonAsync($"{GetApiUrl()}/close/multiple", dto);
        if (response.IsSuccessStatusCode)
            return await response.Content.ReadFromJsonAsync<UpdateMultipleOperationResponseDTO>();
        else
            return null;
    }
}
