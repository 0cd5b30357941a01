/*
 * Extends the generic product-item service for WirelessInterfaceDTO with two extra calls on
 * api/wirelessInterface: reading the mesh link statuses of one interface and setting the chart
 * color of an interface. The first falls back to an empty array when the safe read yields null.
 * The second returns null on a non-success status and lets exceptions from the request reach the
 * caller.
 */
using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Shared.DTO.NetworkItems;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.SignalR.ServerServiceToClientsSignals;
using Allanor.WaveManager.Shared.DTO.Firmwares;
using Allanor.WaveManager.Shared.DTO.Licenses;
using Allanor.WaveManager.Shared.DTO.Logging;
using Allanor.WaveManager.Shared.DTO.Tools;
using Allanor.WaveManager.Shared.Extensions;
using Allanor.WaveManager.Shared.DTO.Records;
using Allanor.WaveManager.Shared.SignalR.WebAssemblySignals;
using Microsoft.AspNetCore.Components.Forms;
using System;
using System.Text.Json;
using System.Net.Http.Json;

namespace Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices
{
    public class WirelessInterfaceService : BaseOnDemandEnumerableProductItemHttpService<WirelessInterfaceDTO>
    {
        public static string API_URL { get; } = $"api/wirelessInterface";
        public WirelessInterfaceService(IHttpClientFactory http, Microsoft.Extensions.Logging.ILogger<WirelessInterfaceService> logger) : base(http, logger)
        {
        }

        public override string GetApiUrl()
        {
            return API_URL;
        }

        public async Task<MeshLinkStatusDTO[]> GetMeshWirelessInterfacesAPI(int wirelessInterfaceId)
        {
            // For interface 6 the path is api/wirelessInterface/6/MeshLink. The empty-array
            // fallback below keeps the non-nullable return type true.
            var dto = await _http.GetClientWithAuth().GetFromJsonSafeAsync<MeshLinkStatusDTO[]>($"{GetApiUrl()}/{wirelessInterfaceId}/MeshLink");
            if (dto == null)
                dto = [];
            return dto;
        }

        public async Task<UpdateOperationResponseDTO?> UpdateWirelessInterfaceColorAPI(int wirelessInterfaceId, string chartcolor)
        {
            // The id and color are packed into one DTO and sent as JSON in a PUT to
            // api/wirelessInterface/ChartColor, so the id travels in the body, not the route. The
            // color string is passed on exactly as given.
            var request = new ChartColorUpdateRequestDTO
            {
                Id = wirelessInterfaceId,
                ChartColor = chartcolor
            };

            var response = await _http.GetClientWithAuth().PutAsJsonAsync( GetApiUrl()+ "/ChartColor", request);
            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadFromJsonAsync<UpdateOperationResponseDTO>();
            }

            return null;
        }
    }

}
