/*
 * Binds the on-demand base service to the product record endpoint and adds no requests of its own.
 */
using Microsoft.Extensions.Logging;

namespace Allanor.WaveManager.Client.Services.HttpServices.RecordServices;

public class ProductRecordService : BaseOnDemandHttpService
{
    public static string API_URL => "api/ProductRecord";

    public ProductRecordService(IHttpClientFactory http, ILogger<ProductRecordService> logger) : base(http, logger) { }

    public override string GetApiUrl() => API_URL;
}
