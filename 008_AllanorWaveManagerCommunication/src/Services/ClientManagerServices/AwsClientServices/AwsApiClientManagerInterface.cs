/*
 * Stores and fetches files through a management web API. A GET carrying the API key asks it for a
 * presigned link for an object key and operation. The bytes are then PUT to or read from that link
 * with a plain client that carries no key. Deletion is one keyed DELETE on the API. Every method
 * catches exceptions and returns a response whose flag and ErrorMessage tell the outcome, so
 * callers check the flag rather than catch. Upload and download both get their links through the
 * virtual GetPresignedUrlAsync, so a subclass that overrides it changes where their links come
 * from.
 */
using Allanor.WaveManager.Communication.Data.FileSharing;
using Allanor.WaveManager.Communication.Data.FileSharing.Aws;
using Allanor.WaveManager.Data.Services.LaunchSettingServices;
using Allanor.WaveManager.Shared.Extensions;
using Microsoft.Extensions.Logging;

namespace Allanor.WaveManager.Communication.Services.ClientManagerServices.AwsClientServices;

/// <summary>
/// File sharing through the management API: signed links come from the API, the bytes go to the
/// signed link. Subclasses may replace each operation.
/// </summary>
public class AwsApiClientManagerInterface
{
    protected readonly ILogger _logger;
    protected readonly IHttpClientFactory _httpClientFactory;

    public AwsApiClientManagerInterface(ILogger logger, IHttpClientFactory httpClientFactory)
    {
        _logger = logger;
        _httpClientFactory = httpClientFactory;
    }

    public virtual async Task<PresignedURLGenerationResponse> GetPresignedUrlAsync(string objectKey, EFileSharingOperation fileSharingOperation, string contentType, int expiresIn_S, string? localPresignedUrlOrigin = null)
    {
        PresignedURLGenerationResponse response = new PresignedURLGenerationResponse { ObjectKey = objectKey };
        try
        {
            AwsPresignedURLGenerationRequest request = new AwsPresignedURLGenerationRequest
            {
                OperationType = fileSharingOperation.GetDescription(),
                ObjectKey = objectKey,
                ContentType = contentType,
                ExpiresIn_S = expiresIn_S,
            };
            HttpResponseMessage httpResponse = await GetHttpClientWithApiKey().GetAsync(AwsClientManagerConstants.AWS_WM_MANAGEMENT_API + AwsClientManagerConstants.AWS_PRESIGNED_UR_GENERATIONL_SUFFIX + "?" + request.GetURLParameters());
            var (success, data, err) = (await httpResponse.Content.ReadAsStringAsync()).TryDeserialize<AwsPresignedURLGenerationResponse>();
            // All three conditions must hold: a 2xx status, a body that deserializes, and an OK
            // state in that body. The short-circuit && dereferences data only after success is
            // true.
            response.IsGenerated = httpResponse.IsSuccessStatusCode && success && data.StatusCode == EAwsFileSharingOperationState.OK;
            response.PresignedURL = response.IsGenerated ? data.PresignedURL : null;
            // On failure the message is the first non-null of the API's Message, the
            // deserialization error and the HTTP status name, such as "Forbidden".
            response.ErrorMessage = response.IsGenerated ? null : (data?.Message ?? err ?? httpResponse.StatusCode.ToString());
        }
        catch (Exception exception)
        {
            response.IsGenerated = false;
            response.ErrorMessage = exception.Message;
        }
        return response;
    }

    public virtual async Task<FileUploadResponse> UploadFileAsync(byte[] content, string objectKey, string contentType, int? expiresIn_S)
    {
        FileUploadResponse response = new FileUploadResponse { ObjectKey = objectKey };
        try
        {
            // With no expiry given, the link is requested for 60 seconds.
            PresignedURLGenerationResponse presignedUrl = await GetPresignedUrlAsync(objectKey, EFileSharingOperation.Upload, contentType, expiresIn_S ?? 60);
            if (!presignedUrl.IsGenerated)
            {
                // A link failure passes its message through with IsUploaded still at its default
                // of false.
                response.ErrorMessage = presignedUrl.ErrorMessage;
                return response;
            }
            // A fresh client without the x-api-key header sends the bytes, because the presigned
            // link itself carries the authorization.
            HttpResponseMessage httpResponse = await _httpClientFactory.CreateClient().PutAsync(presignedUrl.PresignedURL, new ByteArrayContent(content));
            response.IsUploaded = httpResponse.IsSuccessStatusCode;
            response.ErrorMessage = response.IsUploaded ? null : httpResponse.StatusCode.ToString();
        }
        catch (Exception exception)
        {
            response.IsUploaded = false;
            response.ErrorMessage = exception.Message;
        }
        return response;
    }

    public virtual async Task<FileDownloadResponse> DownloadFileAsync(string objectKey, string contentType, int? expiresIn_S)
    {
        FileDownloadResponse response = new FileDownloadResponse { ObjectKey = objectKey };
        try
        {
            PresignedURLGenerationResponse presignedUrl = await GetPresignedUrlAsync(objectKey, EFileSharingOperation.Download, contentType, expiresIn_S ?? 60);
            if (!presignedUrl.IsGenerated)
            {
                response.ErrorMessage = presignedUrl.ErrorMessage;
                return response;
            }
            // GetByteArrayAsync throws on a non-success status. A failed download therefore lands
            // in the catch with the exception message rather than a status name.
            response.Data = await _httpClientFactory.CreateClient().GetByteArrayAsync(presignedUrl.PresignedURL);
            response.IsDownloaded = true;
        }
        catch (Exception exception)
        {
            response.IsDownloaded = false;
            response.ErrorMessage = exception.Message;
        }
        return response;
    }

    public virtual async Task<FileDeletionResponse> DeleteFileAsync(string objectKey)
    {
        FileDeletionResponse response = new FileDeletionResponse { ObjectKey = objectKey };
        try
        {
            // The object key is percent-escaped before it is formatted into the path. For example,
            // "a/b.csv" is sent as "a%2Fb.csv" in a single path segment.
            HttpResponseMessage httpResponse = await GetHttpClientWithApiKey().DeleteAsync(AwsClientManagerConstants.AWS_WM_MANAGEMENT_API + string.Format(AwsClientManagerConstants.AWS_OBJECT_KEY_SUFFIX_FORMAT, Uri.EscapeDataString(objectKey)));
            var (success, data, err) = (await httpResponse.Content.ReadAsStringAsync()).TryDeserialize<BaseAwsFileSharingOperationResponse>();
            response.IsDeleted = httpResponse.IsSuccessStatusCode && success && data.StatusCode == EAwsFileSharingOperationState.OK;
            response.ErrorMessage = response.IsDeleted ? null : (data?.Message ?? err ?? httpResponse.StatusCode.ToString());
        }
        catch (Exception exception)
        {
            response.IsDeleted = false;
            response.ErrorMessage = exception.Message;
        }
        return response;
    }

    /// <summary>
    /// Each call creates a new client from the factory, so adding the header to
    /// DefaultRequestHeaders does not pile up across requests.
    /// </summary>
    private HttpClient GetHttpClientWithApiKey()
    {
        HttpClient client = _httpClientFactory.CreateClient();
        client.DefaultRequestHeaders.Add("x-api-key", LaunchSettingService.GetClientKey());
        return client;
    }
}
