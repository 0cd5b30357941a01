/*
 * Requests function record series from the server by posting filter objects, one route for a
 * single function and one for several at once. A successful response is deserialized and returned
 * as is. On a failing status, debug builds stop at Debug.Assert, while release builds return an
 * empty series instead of throwing.
 */
using Allanor.WaveManager.Client.Extensions;
using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Shared.DTO.Records;
using Allanor.WaveManager.Shared.DTO.Tools;
using Microsoft.Extensions.Logging;
using System.Diagnostics;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Client.Services.HttpServices.RecordServices
{
    /// <summary>
    /// Class which represents the service associated with the Function Record entity
    /// </summary>
    public class FunctionRecordService : BaseOnDemandHttpService
    {
        /// <summary>
        /// Both record routes are built by appending "/Filtered" segments to this root.
        /// </summary>
        public static string API_URL => "api/FunctionRecord";
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="http">http client to manipulate api</param>
        public FunctionRecordService(IHttpClientFactory http, ILogger<FunctionRecordService> logger) : base(http, logger)
        {
        }


        /// <inheritdoc/>
        public override string GetApiUrl() { return API_URL; }

        /// <summary>
        /// Http POST request to get filtered function records
        /// </summary>
        /// <returns>asynchronous task</returns>
        public async Task<FunctionRecordSerieDTO> GetFilteredFunctionRecords(FilteredFunctionRecordRequestDTO dto)
        {
            // POST is used because the filter travels as a JSON body.
            var result = await _http.GetClientWithAuth().PostAsJsonAsync(this.GetApiUrl() + $"/Filtered", dto);
            if (result.IsSuccessStatusCode)
            {
                FunctionRecordSerieDTO response = await result.Content.ReadFromJsonAsync<FunctionRecordSerieDTO>();
                return response;
            }
            else
            {
                // Debug.Assert is compiled only into debug builds, so in release this branch just
                // falls through to the empty fallback.
                Debug.Assert(false);
            }
            // The fallback copies FunctionId from the request so callers can still tell which
            // function the empty series belongs to.
            return new FunctionRecordSerieDTO()
            {
                FunctionId = dto.FunctionId
            };
        }

        /// <summary>
        /// Http POST request to get multiple clients and function
        /// </summary>
        /// <returns>asynchronous task</returns>
        public async Task<MultipleFunctionRecordSerieDTO> GetMultipleFilteredFunctionRecords(MultipleFilteredFunctionRecordRequestDTO dto)
        {
            // The multiple-series route shares the same "/Filtered" prefix with a "/multiple"
            // suffix.
            var result = await _http.GetClientWithAuth().PostAsJsonAsync(this.GetApiUrl() + $"/Filtered/multiple", dto);
            if (result.IsSuccessStatusCode)
            {
                MultipleFunctionRecordSerieDTO response = await result.Content.ReadFromJsonAsync<MultipleFunctionRecordSerieDTO>();
                return response;
            }
            else
            {
                Debug.Assert(false);
            }
            // Unlike the single-function fallback, nothing from the request is copied into this
            // empty result.
            return new MultipleFunctionRecordSerieDTO();
        }
    }
}
