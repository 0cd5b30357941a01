using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using Allanor.WaveManager.Shared.DTO.Records;
using Allanor.WaveManager.Shared.Extensions;

namespace Allanor.WaveManager.Client.Services.HttpServices.RecordServices
{
    /// <summary>
    /// Service for fetching bandwidth records (RX/TX speed, processed, dropped, error)
    /// </summary>
    public class BandwidthRecordService : BaseOnDemandHttpService
    {
        /// <summary>
        /// API URL endpoint for bandwidth records
        /// </summary>
        public static string API_URL { get => "api/BandwidthRecord"; }

        /// <summary>
        /// Initializes a new instance of the BandwidthRecordService
        /// </summary>
        /// <param name="http">HTTP client factory</param>
        /// <param name="logger">Logger instance</param>
        public BandwidthRecordService(IHttpClientFactory http, ILogger<BandwidthRecordService> logger) : base(http, logger)
        {
        }

        /// <summary>
        /// Gets the API URL endpoint for this service
        /// </summary>
        /// <returns>API URL string</returns>
        public override string GetApiUrl()
        {
            // Every request path in this service is built from this value, so changing API_URL
            // moves all twelve endpoints together.
            return API_URL;
        }

        /// <summary>
        /// Get filtered RX speed records
        /// </summary>
        public async Task<ProductItemRecordSerieDTO> GetFilteredRXSpeedRecords(FilteredProductItemRecordRequestDTO dto)
        {
            // Every single-series method sends the filter as a JSON POST body rather than as query
            // parameters. It appends "/<metric>/filtered" to the base path, so the server route
            // segment must match the metric name exactly, e.g.
            // "api/BandwidthRecord/RXSpeed/filtered".
            var response = await _http.GetClientWithAuth().PostAsJsonAsync($"{GetApiUrl()}/RXSpeed/filtered", dto);
            // A non-success status yields null rather than an exception, so callers must
            // null-check before plotting. On success the body is read as JSON, and a literal
            // "null" body also gives null.
            return response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<ProductItemRecordSerieDTO>() : null;
        }

        /// <summary>
        /// Get multiple filtered RX speed records (multiple products)
        /// </summary>
        public async Task<ProductItemRecordSerieDTO[]> GetMultipleFilteredRXSpeedRecords(FilteredMultipleProductItemRecordRequestDTO dto)
        {
            // The multiple-product variant adds "/multiple" to the same metric path and expects a
            // JSON array back, one series per requested product.
            var response = await _http.GetClientWithAuth().PostAsJsonAsync($"{GetApiUrl()}/RXSpeed/filtered/multiple", dto);
            // On a non-success status this returns an empty array, so callers can iterate without
            // a null check. A successful response whose body is the JSON literal null still
            // returns null.
            return response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<ProductItemRecordSerieDTO[]>() : new ProductItemRecordSerieDTO[0];
        }

        /// <summary>
        /// Get filtered TX speed records
        /// </summary>
        public async Task<ProductItemRecordSerieDTO> GetFilteredTXSpeedRecords(FilteredProductItemRecordRequestDTO dto)
        {
            // This uses the same request and failure contract as the RX speed method. Only the
            // "TXSpeed" route segment differs.
            var response = await _http.GetClientWithAuth().PostAsJsonAsync($"{GetApiUrl()}/TXSpeed/filtered", dto);
            return response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<ProductItemRecordSerieDTO>() : null;
        }

        /// <summary>
        /// Get multiple filtered TX speed records (multiple products)
        /// </summary>
        public async Task<ProductItemRecordSerieDTO[]> GetMultipleFilteredTXSpeedRecords(FilteredMultipleProductItemRecordRequestDTO dto)
        {
            // On failure this returns an empty array, as the other multiple-product methods do,
            // and never null from the status check.
            var response = await _http.GetClientWithAuth().PostAsJsonAsync($"{GetApiUrl()}/TXSpeed/filtered/multiple", dto);
            return response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<ProductItemRecordSerieDTO[]>() : new ProductItemRecordSerieDTO[0];
        }

        /// <summary>
        /// Get filtered RX processed records
        /// </summary>
        public async Task<ProductItemRecordSerieDTO> GetFilteredRXProcessedRecords(FilteredProductItemRecordRequestDTO dto)
        {
            // Processed counts share the speed methods' request and response shapes, so one DTO
            // type serves every metric.
            var response = await _http.GetClientWithAuth().PostAsJsonAsync($"{GetApiUrl()}/RXProcessed/filtered", dto);
            return response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<ProductItemRecordSerieDTO>() : null;
        }

        /// <summary>
        /// Get multiple filtered RX processed records (multiple products)
        /// </summary>
        public async Task<ProductItemRecordSerieDTO[]> GetMultipleFilteredRXProcessedRecords(FilteredMultipleProductItemRecordRequestDTO dto)
        {
            var response = await _http.GetClientWithAuth().PostAsJsonAsync($"{GetApiUrl()}/RXProcessed/filtered/multiple", dto);
            return response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<ProductItemRecordSerieDTO[]>() : new ProductItemRecordSerieDTO[0];
        }

        /// <summary>
        /// Get filtered TX processed records
        /// </summary>
        public async Task<ProductItemRecordSerieDTO> GetFilteredTXProcessedRecords(FilteredProductItemRecordRequestDTO dto)
        {
            var response = await _http.GetClientWithAuth().PostAsJsonAsync($"{GetApiUrl()}/TXProcessed/filtered", dto);
            return response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<ProductItemRecordSerieDTO>() : null;
        }

        /// <summary>
        /// Get multiple filtered TX processed records (multiple products)
        /// </summary>
        public async Task<ProductItemRecordSerieDTO[]> GetMultipleFilteredTXProcessedRecords(FilteredMultipleProductItemRecordRequestDTO dto)
        {
            var response = await _http.GetClientWithAuth().PostAsJsonAsync($"{GetApiUrl()}/TXProcessed/filtered/multiple", dto);
            return response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<ProductItemRecordSerieDTO[]>() : new ProductItemRecordSerieDTO[0];
        }

        /// <summary>
        /// Get filtered RX dropped records
        /// </summary>
        public async Task<ProductItemRecordSerieDTO> GetFilteredRXDroppedRecords(FilteredProductItemRecordRequestDTO dto)
        {
            // The dropped-record route follows the same "<metric>/filtered" pattern, and a failed
            // status gives null.
            var response = await _http.GetClientWithAuth().PostAsJsonAsync($"{GetApiUrl()}/RXDropped/filtered", dto);
            return response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<ProductItemRecordSerieDTO>() : null;
        }

        /// <summary>
        /// Get multiple filtered RX dropped records (multiple products)
        /// </summary>
        public async Task<ProductItemRecordSerieDTO[]> GetMultipleFilteredRXDroppedRecords(FilteredMultipleProductItemRecordRequestDTO dto)
        {
            var response = await _http.GetClientWithAuth().PostAsJsonAsync($"{GetApiUrl()}/RXDropped/filtered/multiple", dto);
            return response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<ProductItemRecordSerieDTO[]>() : new ProductItemRecordSerieDTO[0];
        }

        /// <summary>
        /// Get filtered TX dropped records
        /// </summary>
        public async Task<ProductItemRecordSerieDTO> GetFilteredTXDroppedRecords(FilteredProductItemRecordRequestDTO dto)
        {
            var response = await _http.GetClientWithAuth().PostAsJsonAsync($"{GetApiUrl()}/TXDropped/filtered", dto);
            return response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<ProductItemRecordSerieDTO>() : null;
        }

        /// <summary>
        /// Get multiple filtered TX dropped records (multiple products)
        /// </summary>
        public async Task<ProductItemRecordSerieDTO[]> GetMultipleFilteredTXDroppedRecords(FilteredMultipleProductItemRecordRequestDTO dto)
        {
            var response = await _http.GetClientWithAuth().PostAsJsonAsync($"{GetApiUrl()}/TXDropped/filtered/multiple", dto);
            return response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<ProductItemRecordSerieDTO[]>() : new ProductItemRecordSerieDTO[0];
        }

        /// <summary>
        /// Get filtered RX error records
        /// </summary>
        public async Task<ProductItemRecordSerieDTO> GetFilteredRXErrorRecords(FilteredProductItemRecordRequestDTO dto)
        {
            // Error-count series use the same single-product contract: a JSON POST body, and null
            // when the status is not successful.
            var response = await _http.GetClientWithAuth().PostAsJsonAsync($"{GetApiUrl()}/RXError/filtered", dto);
            return response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<ProductItemRecordSerieDTO>() : null;
        }

        /// <summary>
        /// Get multiple filtered RX error records (multiple products)
        /// </summary>
        public async Task<ProductItemRecordSerieDTO[]> GetMultipleFilteredRXErrorRecords(FilteredMultipleProductItemRecordRequestDTO dto)
        {
            // On failure this returns an empty array, which lets error charts render with no data
            // instead of faulting.
            var response = await _http.GetClientWithAuth().PostAsJsonAsync($"{GetApiUrl()}/RXError/filtered/multiple", dto);
            return response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<ProductItemRecordSerieDTO[]>() : new ProductItemRecordSerieDTO[0];
        }

        /// <summary>
        /// Get filtered TX error records
        /// </summary>
        public async Task<ProductItemRecordSerieDTO> GetFilteredTXErrorRecords(FilteredProductItemRecordRequestDTO dto)
        {
            // The TX error series mirrors RX error, and a failed status returns null.
            var response = await _http.GetClientWithAuth().PostAsJsonAsync($"{GetApiUrl()}/TXError/filtered", dto);
            return response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<ProductItemRecordSerieDTO>() : null;
        }

        /// <summary>
        /// Get multiple filtered TX error records (multiple products)
        /// </summary>
        public async Task<ProductItemRecordSerieDTO[]> GetMultipleFilteredTXErrorRecords(FilteredMultipleProductItemRecordRequestDTO dto)
        {
            // This is the last metric pair. An unsuccessful response gives an empty array here
            // too.
            var response = await _http.GetClientWithAuth().PostAsJsonAsync($"{GetApiUrl()}/TXError/filtered/multiple", dto);
            return response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<ProductItemRecordSerieDTO[]>() : new ProductItemRecordSerieDTO[0];
        }
    }
}
