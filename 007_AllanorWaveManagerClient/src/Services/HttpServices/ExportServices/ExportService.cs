using Allanor.WaveManager.Client.Extensions;
using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Shared.DTO.Export;
using Allanor.WaveManager.Shared.DTO.Records;
using Allanor.WaveManager.Shared.DTO.Tools;
using Microsoft.Extensions.Logging;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace Allanor.WaveManager.Client.Services.HttpServices.ExportServices
{
    /// <summary>
    /// Class which represents the service associated with the data export
    /// </summary>
    public class ExportService : BaseOnDemandHttpService
    {
        public static string API_URL => "api/export";
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="http">http client to manipulate api</param>
        public ExportService(IHttpClientFactory http, ILogger<ExportService> logger)
            : base(http, logger)
        {
        }


        /// <inheritdoc/>
        public override string GetApiUrl() { return API_URL; }

        /// <summary>
        /// POST request to get exported data
        /// </summary>
        /// <returns>asynchronous task</returns>
        public async Task<byte[]> GetExportedDataAPI(ExportProductRequestDTO exportProductRequestDTO)
        {
            // The response body is the exported file content, returned as raw bytes.
            var result = await _http.GetClientWithAuth().PostAsJsonAsync(this.GetApiUrl() + $"/Products/", exportProductRequestDTO);
            if (result.IsSuccessStatusCode)
            {
                return await result.Content.ReadAsByteArrayAsync();
            }
            // An empty array signals failure, so callers should treat zero length as no export.
            return new byte[0];
        }


    }
}
