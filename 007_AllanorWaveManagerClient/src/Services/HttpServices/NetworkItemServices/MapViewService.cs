/*
 * Reads, creates and deletes the user's map views over HTTP at api/MapView. Each method sends one
 * request and returns null when the status is not successful, so callers must treat null as
 * failure.
 */
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.DTO.MapView;
using Allanor.WaveManager.Shared.Extensions;
using Microsoft.Extensions.Logging;
using System.Net.Http.Json;

namespace Allanor.WaveManager.Client.Services.HttpServices.NetworkItemServices
{
    public class MapViewService : BaseOnDemandHttpService
    {
        public static string API_URL { get { return "api/MapView"; } }
        public MapViewService(IHttpClientFactory http, ILogger<MapViewService> logger)
            : base(http, logger) { }

        public override string GetApiUrl()
        {
            return API_URL;
        }

        /// <summary>
        /// A GET on the base route returns every map view as a list; null means the request failed,
        /// unlike an empty list.
        /// </summary>
        public async Task<List<MapViewDTO>?> GetAllUserMapView()
        {
            var response = await _http.GetClientWithAuth().GetAsync(GetApiUrl());
            List<MapViewDTO> mapViewDtos;
            if (response.IsSuccessStatusCode)
            {
                mapViewDtos = await response.Content.ReadFromJsonAsync<List<MapViewDTO>>();
            }
            else
            {
                return null;
            }
            return mapViewDtos;
        }

        /// <summary>
        /// POSTs the DTO as JSON and returns the server's create confirmation, or null on a
        /// non-success status.
        /// </summary>
        public async Task<CreateOperationResponseDTO?> AddMapView(MapViewDTO dto)
        {
            var response = await _http.GetClientWithAuth().PostAsJsonAsync(GetApiUrl(), dto);
            return response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<CreateOperationResponseDTO>() : null;
        }
        
        public async Task<DeleteOperationResponseDTO?> DeleteMapView(int id)
        {
            // The id is appended as a path segment, for example id 5 gives api/MapView/5.
            var response = await _http.GetClientWithAuth().DeleteAsync($"{GetApiUrl()}/{id}");
            return response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<DeleteOperationResponseDTO>() : null;
        }
    }
}
