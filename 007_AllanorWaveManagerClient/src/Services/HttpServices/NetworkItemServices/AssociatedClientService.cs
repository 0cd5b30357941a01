/*
 * Keeps associated wireless clients from the wireless-interface endpoint in step with pushed
 * status changes. Listing and filtering come from the base service. Handle takes a server signal
 * holding several statuses and matches each one to a client by MAC address through
 * GetFilteredItemsAsync. It swaps in a status only when that status is newer, then publishes one
 * web-assembly signal so listeners can refresh.
 */
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Shared.SignalR;
using Allanor.WaveManager.Shared.SignalR.ServerServiceToClientsSignals;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Microsoft.Extensions.Logging;

namespace Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;

public class AssociatedClientService : BaseCachedEnumerableHttpService<AssociatedClientDTO, AssociatedClientUpdatedServerSignal, AssociatedClientUpdatedWebAssemblySignal>, IListener<AssociatedClientStatusUpdatedServerSignal>
{
    public static string API_URL => "api/wirelessInterface/AssociatedClient";

    public AssociatedClientService(IHttpClientFactory http, SignalManager signalManager, ILogger<AssociatedClientService> logger) : base(http, signalManager, logger) { }

    public override string GetApiUrl() => API_URL;


    public async void Handle(AssociatedClientStatusUpdatedServerSignal obj)
    {
        foreach (var acs in obj.Statuses)
        {
            var client = (await GetFilteredItemsAsync(w => w.MacAddress == acs.ClientMacAddress)).FirstOrDefault();
            if (client != null)
            {
                // Only a strictly newer timestamp wins, so an equal or older status leaves the
                // current one in place.
                if (client.CurrentStatus.LastUpdateDateTime_Utc < acs.Status.LastUpdateDateTime_Utc)
                    client.CurrentStatus = acs.Status;
            }
        }

        // Published once after the loop, even when no status matched a known client.
        _signalManager.PublishWebAssemblySignal<AssociatedClientUpdatedWebAssemblySignal>(new AssociatedClientUpdatedWebAssemblySignal());
    }
}
