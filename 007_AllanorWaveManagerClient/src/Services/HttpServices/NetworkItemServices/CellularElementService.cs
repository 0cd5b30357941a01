/*
 * Points the on-demand product-item base service at the cellular element endpoint, and this type
 * adds nothing beyond supplying that URL through GetApiUrl.
 */
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.SignalR.ServerServiceToClientsSignals;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Microsoft.Extensions.Logging;

namespace Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices;

public class CellularElementService : BaseOnDemandEnumerableProductItemHttpService<CellularElementDTO>
{
    public static string API_URL => "api/element/cellular";

    public CellularElementService(IHttpClientFactory http, ILogger<CellularElementService> logger) : base(http, logger) { }

    public override string GetApiUrl() => API_URL;

}
