/*
 * Client wrapper for the catalog endpoint under api/catalog, built on the on-demand enumerable
 * HTTP base for CatalogDTO. Uploading a catalog file sends it as multipart form data with PUT and
 * reads back an update result. The version query always yields a DTO, falling back to version
 * "1.0" when nothing comes back.
 */
using System.Net.Http.Json;
using Allanor.WaveManager.Client.Services.SignalServices;
using Allanor.WaveManager.Shared.DTO.Catalogs;
using Allanor.WaveManager.Shared.DTO.Confirmations;
using Allanor.WaveManager.Shared.Extensions;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Logging;
using System.Net.Http.Headers;

namespace Allanor.WaveManager.Client.Services.HttpServices.DatabaseServices
{
    public class CatalogService : BaseOnDemandEnumerableHttpService<CatalogDTO>
    {
        public static string API_URL { get { return $"api/catalog"; } }

        public CatalogService(IHttpClientFactory http, SignalManager signalManager, ILogger<CatalogService> logger) : base(http, logger)
        {
        }

        /// <summary>
        /// Both methods below build their routes from this value.
        /// </summary>
        public override string GetApiUrl()
        {
            return API_URL;
        }

        public async Task<UpdateOperationResponseDTO?> UpdateCatalogsAPI(IBrowserFile file)
        {
            // Disposing the multipart content at the end of the using also disposes the file
            // stream content added to it.
            using (MultipartFormDataContent formContent = new MultipartFormDataContent())
            {
                try
                {
                    formContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data");
                    // The stream limit is set to the file's own size, so OpenReadStream does not
                    // reject files larger than its default maximum.
                    long maxFileSize = file.Size;
                    StreamContent fileContent = new StreamContent(file.OpenReadStream(maxFileSize));
                    formContent.Add(fileContent, "file", file.Name);
                    // Any failure in opening the file, sending the request or parsing the reply,
                    // including a body that is not valid JSON, ends in the catch and yields null.
                    HttpResponseMessage updateCatalogResp = await _http.GetClientWithAuth().PutAsync(GetApiUrl(), formContent);
                    UpdateOperationResponseDTO? updateCatalogResult = await updateCatalogResp.Content.ReadFromJsonAsync<UpdateOperationResponseDTO>();
                    return updateCatalogResult;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }


        public async Task<CatalogVersionDTO?> GetCatalogVersionAPI()
        {
            CatalogVersionDTO? catalogVersion = await _http.GetClientWithAuth().GetFromJsonSafeAsync<CatalogVersionDTO?>($"{GetApiUrl()}/Version");
            // Replacing null with a "1.0" DTO lets callers such as the About page use the result
            // without a null check.
            if (catalogVersion == null) 
                catalogVersion = new CatalogVersionDTO() { Version = "1.0" };
            return catalogVersion;
        }
    }
}
