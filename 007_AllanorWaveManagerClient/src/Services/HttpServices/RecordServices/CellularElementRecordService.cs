/*
 * Fetches time series of cellular element measurements from the record endpoint, with one pair of
 * methods per measure. Each pair POSTs the filter DTO as JSON with the authenticated client to a
 * route for that measure. The single form targets a filtered route and returns one series, or null
 * on a non-success status. The multiple form targets filtered/multiple and returns an array, or an
 * empty array on a non-success status. No method here catches exceptions, and none keeps results
 * between calls.
 */
using Microsoft.Extensions.Logging;
using Allanor.WaveManager.Shared.DTO.Records;
using System.Net.Http.Json;
using Allanor.WaveManager.Shared.Extensions;

namespace Allanor.WaveManager.Client.Services.HttpServices.RecordServices;

public class CellularElementRecordService: BaseOnDemandHttpService
{
    public static string API_URL => "api/CellularElementRecord";

    public CellularElementRecordService(IHttpClientFactory http, ILogger<CellularElementRecordService> logger): base(http, logger) { }

    public override string GetApiUrl() => API_URL;

    #region Rssi

    /// <summary>
    /// The filter goes in the POST body, not the query string. Null tells the caller that the
    /// server answered with a non-success status.
    /// </summary>
    public async Task<ProductItemRecordSerieDTO?> GetFilteredRssiRecords(FilteredProductItemRecordRequestDTO dto)
    {
        var response = await _http.GetClientWithAuth().PostAsJsonAsync($"{GetApiUrl()}/rssi/filtered", dto);
        if (response.IsSuccessStatusCode)
            return await response.Content.ReadFromJsonAsync<ProductItemRecordSerieDTO>();
        return null;
    }

    /// <summary>
    /// Sends several items' filter in one request. A failed status gives an empty array rather than
    /// null, unlike the single form.
    /// </summary>
    public async Task<ProductItemRecordSerieDTO[]> GetFilteredMultipleRssiRecords(FilteredMultipleProductItemRecordRequestDTO dto)
    {
        var response = await _http.GetClientWithAuth().PostAsJsonAsync($"{GetApiUrl()}/rssi/filtered/multiple", dto);
        if (response.IsSuccessStatusCode)
            return await response.Content.ReadFromJsonAsync<ProductItemRecordSerieDTO[]>();
        return [];
    }

    #endregion

    #region Rsrp

    /// <summary>
    /// Same request and failure contract as the RSSI single query, sent to the Rsrp route.
    /// </summary>
    public async Task<ProductItemRecordSerieDTO?> GetFilteredRsrpRecords(FilteredProductItemRecordRequestDTO dto)
    {
        var response = await _http.GetClientWithAuth().PostAsJsonAsync($"{GetApiUrl()}/Rsrp/filtered", dto);
        if (response.IsSuccessStatusCode)
            return await response.Content.ReadFromJsonAsync<ProductItemRecordSerieDTO>();
        return null;
    }

    /// <summary>
    /// Same contract as the multiple RSSI query: one array for all requested items, or empty on
    /// failure.
    /// </summary>
    public async Task<ProductItemRecordSerieDTO[]> GetFilteredMultipleRsrpRecords(FilteredMultipleProductItemRecordRequestDTO dto)
    {
        var response = await _http.GetClientWithAuth().PostAsJsonAsync($"{GetApiUrl()}/Rsrp/filtered/multiple", dto);
        if (response.IsSuccessStatusCode)
            return await response.Content.ReadFromJsonAsync<ProductItemRecordSerieDTO[]>();
        return [];
    }

    #endregion

    #region Rsrq

    /// <summary>
    /// Single-series RSRQ query, which returns null when the status is not a success.
    /// </summary>
    public async Task<ProductItemRecordSerieDTO?> GetFilteredRsrqRecords(FilteredProductItemRecordRequestDTO dto)
    {
        var response = await _http.GetClientWithAuth().PostAsJsonAsync($"{GetApiUrl()}/Rsrq/filtered", dto);
        if (response.IsSuccessStatusCode)
            return await response.Content.ReadFromJsonAsync<ProductItemRecordSerieDTO>();
        return null;
    }

    /// <summary>
    /// Multiple-series RSRQ query, which falls back to an empty array.
    /// </summary>
    public async Task<ProductItemRecordSerieDTO[]> GetFilteredMultipleRsrqRecords(FilteredMultipleProductItemRecordRequestDTO dto)
    {
        var response = await _http.GetClientWithAuth().PostAsJsonAsync($"{GetApiUrl()}/Rsrq/filtered/multiple", dto);
        if (response.IsSuccessStatusCode)
            return await response.Content.ReadFromJsonAsync<ProductItemRecordSerieDTO[]>();
        return [];
    }

    #endregion

    #region Sinr

    /// <summary>
    /// Single-series SINR query with the same null-on-failure rule.
    /// </summary>
    public async Task<ProductItemRecordSerieDTO?> GetFilteredSinrRecords(FilteredProductItemRecordRequestDTO dto)
    {
        var response = await _http.GetClientWithAuth().PostAsJsonAsync($"{GetApiUrl()}/Sinr/filtered", dto);
        if (response.IsSuccessStatusCode)
            return await response.Content.ReadFromJsonAsync<ProductItemRecordSerieDTO>();
        return null;
    }

    /// <summary>
    /// Multiple-series SINR query with the same empty-array fallback.
    /// </summary>
    public async Task<ProductItemRecordSerieDTO[]> GetFilteredMultipleSinrRecords(FilteredMultipleProductItemRecordRequestDTO dto)
    {
        var response = await _http.GetClientWithAuth().PostAsJsonAsync($"{GetApiUrl()}/Sinr/filtered/multiple", dto);
        if (response.IsSuccessStatusCode)
            return await response.Content.ReadFromJsonAsync<ProductItemRecordSerieDTO[]>();
        return [];
    }

    #endregion

    #region DataVolume

    /// <summary>
    /// Data volume arrives in the same series DTO as the signal measures, and null means a
    /// non-success status.
    /// </summary>
    public async Task<ProductItemRecordSerieDTO?> GetFilteredDataVolumeRecords(FilteredProductItemRecordRequestDTO dto)
    {
        var response = await _http.GetClientWithAuth().PostAsJsonAsync($"{GetApiUrl()}/DataVolume/filtered", dto);
        if (response.IsSuccessStatusCode)
            return await response.Content.ReadFromJsonAsync<ProductItemRecordSerieDTO>();
        return null;
    }

    /// <summary>
    /// Batch data volume query, which returns an empty array when the request fails.
    /// </summary>
    public async Task<ProductItemRecordSerieDTO[]> GetFilteredMultipleDataVolumeRecords(FilteredMultipleProductItemRecordRequestDTO dto)
    {
        var response = await _http.GetClientWithAuth().PostAsJsonAsync($"{GetApiUrl()}/DataVolume/filtered/multiple", dto);
        if (response.IsSuccessStatusCode)
            return await response.Content.ReadFromJsonAsync<ProductItemRecordSerieDTO[]>();
        return [];
    }

    #endregion

    #region Sim

    /// <summary>
    /// SIM records use the same series DTO and the same single-query contract.
    /// </summary>
    public async Task<ProductItemRecordSerieDTO?> GetFilteredSimRecords(FilteredProductItemRecordRequestDTO dto)
    {
        var response = await _http.GetClientWithAuth().PostAsJsonAsync($"{GetApiUrl()}/Sim/filtered", dto);
        if (response.IsSuccessStatusCode)
            return await response.Content.ReadFromJsonAsync<ProductItemRecordSerieDTO>();
        return null;
    }

    /// <summary>
    /// Batch SIM query, which falls back to an empty array like every multiple method here.
    /// </summary>
    public async Task<ProductItemRecordSerieDTO[]> GetFilteredMultipleSimRecords(FilteredMultipleProductItemRecordRequestDTO dto)
    {
        var response = await _http.GetClientWithAuth().PostAsJsonAsync($"{GetApiUrl()}/Sim/filtered/multiple", dto);
        if (response.IsSuccessStatusCode)
            return await response.Content.ReadFromJsonAsync<ProductItemRecordSerieDTO[]>();
        return [];
    }

    #endregion
}
