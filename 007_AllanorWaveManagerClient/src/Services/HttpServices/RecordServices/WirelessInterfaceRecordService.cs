/*
 * Fetches wireless-interface records, covering RSSI and association series and roaming events as
 * full lists, indexed pages and archived data. Every call uses the authenticated client. A
 * non-success status becomes an empty value instead of an exception. That value is a series
 * carrying only the requested ProductItemId, an empty array, or the indexed DTO's
 * GetDefaultValue(). The archive-by-id call goes through the GetFromJsonSafeAsync extension and
 * turns a null result into an empty array.
 */
using System.Net.Http.Json;
using Allanor.WaveManager.Shared.DTO.Records;
using Microsoft.Extensions.Logging;
using Allanor.WaveManager.Shared.DTO.Indexed;
using Allanor.WaveManager.Shared.DTO.Logging;
using Allanor.WaveManager.Shared.Extensions;

namespace Allanor.WaveManager.Client.Services.HttpServices.RecordServices;

public class WirelessInterfaceRecordService : BaseOnDemandHttpService
{
    public static string API_URL => "api/WirelessInterfaceRecord";

    public WirelessInterfaceRecordService(IHttpClientFactory http, ILogger<WirelessInterfaceRecordService> logger): base(http, logger) { }

    public override string GetApiUrl() => API_URL;


    #region RSSI

    /// <summary>
    /// On failure this returns a series stamped with dto.ProductItemId but holding no records, so
    /// callers can still tell which item it belongs to.
    /// </summary>
    public async Task<ProductItemRecordSerieDTO> GetFilteredRssiRecordsAPI(FilteredProductItemRecordRequestDTO dto)
    {
        var response = await _http.GetClientWithAuth().PostAsJsonAsync($"{GetApiUrl()}/Rssi/Filtered", dto);
        if (response.IsSuccessStatusCode)
            return await response.Content.ReadFromJsonAsync<ProductItemRecordSerieDTO>();
        else
            return new ProductItemRecordSerieDTO() { ProductItemId = dto.ProductItemId };
    }


    /// <summary>
    /// Batch RSSI query. A non-success status gives an empty array.
    /// </summary>
    public async Task<ProductItemRecordSerieDTO[]> GetFilteredMultipleRssiRecordsAPI(FilteredMultipleProductItemRecordRequestDTO dto)
    {
        var response = await _http.GetClientWithAuth().PostAsJsonAsync($"{GetApiUrl()}/Rssi/filtered/multiple", dto);
        if (response.IsSuccessStatusCode)
        {
            return await response.Content.ReadFromJsonAsync<ProductItemRecordSerieDTO[]>();
        }
        else
            return [];
    }

    #endregion RSSI


    #region Association

    /// <summary>
    /// Same fallback as the RSSI single query: an otherwise empty series keyed to the requested
    /// item.
    /// </summary>
    public async Task<ProductItemRecordSerieDTO> GetFilteredAssociationRecordsAPI(FilteredProductItemRecordRequestDTO dto)
    {
        var response = await _http.GetClientWithAuth().PostAsJsonAsync($"{GetApiUrl()}/Association/Filtered", dto);
        if (response.IsSuccessStatusCode)
            return await response.Content.ReadFromJsonAsync<ProductItemRecordSerieDTO>();
        else
            return new ProductItemRecordSerieDTO() { ProductItemId = dto.ProductItemId };
    }

    /// <summary>
    /// Batch association query with the same empty-array fallback.
    /// </summary>
    public async Task<ProductItemRecordSerieDTO[]> GetFilteredMultipleAssociationRecordsAPI(FilteredMultipleProductItemRecordRequestDTO dto)
    {
        var response = await _http.GetClientWithAuth().PostAsJsonAsync($"{GetApiUrl()}/Association/filtered/multiple", dto);
        if (response.IsSuccessStatusCode)
        {
            return await response.Content.ReadFromJsonAsync<ProductItemRecordSerieDTO[]>();
        }
        else
            return [];
    }
    #endregion

    #region Roaming

    /// <summary>
    /// The ?? [] turns a JSON null body into an empty array. So although the return type is
    /// nullable, both paths return an array.
    /// </summary>
    public async Task<RoamingRecordDTO[]?> GetFilteredRoamingRecordsAPI(FilteredProductItemRecordRequestDTO dto)
    {
        var response = await _http.GetClientWithAuth().PostAsJsonAsync($"{GetApiUrl()}/Roaming/filtered", dto);
        if (response.IsSuccessStatusCode)
            return await response.Content.ReadFromJsonAsync<RoamingRecordDTO[]>() ?? [];
        return [];
    }

    /// <summary>
    /// Paged roaming query. A non-success status and a null body both map to GetDefaultValue().
    /// </summary>
    public async Task<IndexedContentResponseDTO<RoamingRecordDTO>> GetFilteredIndexedRoamingRecordsAPI(FilteredIndexedProductItemRecordRequestDTO request)
    {
        var response = await _http.GetClientWithAuth().PostAsJsonAsync($"{GetApiUrl()}/Roaming/Filtered/indexed", request);
        if (response.IsSuccessStatusCode)
            return await response.Content.ReadFromJsonAsync<IndexedContentResponseDTO<RoamingRecordDTO>>() ?? IndexedContentResponseDTO<RoamingRecordDTO>.GetDefaultValue();
        return IndexedContentResponseDTO<RoamingRecordDTO>.GetDefaultValue();
    }

    public async Task<RoamingRecordDTO[]?> GetFilteredRoamingArchiveDataAPI(int archiveId)
    {
        // The archive is named by archiveId in the URL path, and a null from the extension becomes
        // an empty array.
        return await _http.GetClientWithAuth().GetFromJsonSafeAsync<RoamingRecordDTO[]>($"{GetApiUrl()}/roaming/archive/data/{archiveId}") ?? [];
    }

    /// <summary>
    /// Works like the filtered indexed query, but the request points at archived data. Both failure
    /// paths return GetDefaultValue().
    /// </summary>
    public async Task<IndexedContentResponseDTO<RoamingRecordDTO>> GetArchivedIndexedRoamingRecordsAPI(BigDataArchiveIndexedContentRequestDTO request)
    {
        var response = await _http.GetClientWithAuth().PostAsJsonAsync($"{GetApiUrl()}/Roaming/archive/data/indexed", request);

        if (response.IsSuccessStatusCode)
            return await response.Content.ReadFromJsonAsync<IndexedContentResponseDTO<RoamingRecordDTO>>() ?? IndexedContentResponseDTO<RoamingRecordDTO>.GetDefaultValue();
        return IndexedContentResponseDTO<RoamingRecordDTO>.GetDefaultValue();
    }

    #endregion Roaming
}
