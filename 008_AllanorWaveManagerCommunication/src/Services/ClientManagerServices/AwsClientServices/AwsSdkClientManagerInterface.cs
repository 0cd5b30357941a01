/*
 * Serves file sharing straight through the Amazon S3 SDK by overriding the base class's
 * presigned-URL, upload, download and delete operations. All four act on the one bucket named by
 * the constant, through a single S3 client built in the constructor. Each method returns a
 * response carrying the object key and a success flag. When an exception is caught, the flag is
 * false and the exception message is stored, so callers check the flag rather than handle
 * exceptions.
 */
using Allanor.WaveManager.Communication.Data.FileSharing;
using Amazon;
using Amazon.S3;
using Amazon.S3.Model;
using Microsoft.Extensions.Logging;

namespace Allanor.WaveManager.Communication.Services.ClientManagerServices.AwsClientServices;

public class AwsSdkClientManagerInterface : AwsApiClientManagerInterface
{
    private const string AWS_S3_WM_INSTANCES_BUCKET_NAME = "allanor-wavemanager-instances";

    private readonly IAmazonS3 _amazonS3;

    public AwsSdkClientManagerInterface(ILogger<AwsSdkClientManagerInterface> logger, IHttpClientFactory httpClientFactory) :
        base(logger, httpClientFactory)
    {
        // The region is fixed to EU West 1; the SDK resolves credentials through its default
        // provider chain.
        _amazonS3 = new AmazonS3Client(RegionEndpoint.EUWest1);
    }

    #region Overrides of AwsApiClientManagerInterface

    /// <summary>
    /// Runs synchronously and returns an already completed task. With expiresIn_S set to 600, the
    /// URL expires ten minutes after the call, measured in UTC.
    /// </summary>
    public override Task<PresignedURLGenerationResponse> GetPresignedUrlAsync(string objectKey, EFileSharingOperation fileSharingOperation, string contentType, int expiresIn_S, string? localPresignedUrlOrigin = null)
    {
        PresignedURLGenerationResponse response = new PresignedURLGenerationResponse
        {
            ObjectKey = objectKey
        };

        try
        {
            GetPreSignedUrlRequest getPreSignedUrlRequest = new GetPreSignedUrlRequest
            {
                BucketName = AWS_S3_WM_INSTANCES_BUCKET_NAME,
                Key = objectKey,
                Verb = (fileSharingOperation == EFileSharingOperation.Upload) ? HttpVerb.PUT : HttpVerb.GET,
                Expires = DateTime.UtcNow.AddSeconds(expiresIn_S)
            };

            response.PresignedURL = _amazonS3.GetPreSignedURL(getPreSignedUrlRequest);
            response.IsGenerated = true;
        }
        catch (Exception exception)
        {
            response.IsGenerated = false;
            response.ErrorMessage = exception.Message;
        }

        return Task.FromResult(response);
    }

    public override async Task<FileUploadResponse> UploadFileAsync(byte[] content, string objectKey, string contentType, int? expiresIn_S)
    {
        FileUploadResponse fileUploadResponse = new FileUploadResponse
        {
            ObjectKey = objectKey
        };

        try
        {
            using MemoryStream stream = new MemoryStream(content);
            
            // The whole byte array is sent from memory; AutoCloseStream lets the SDK close the
            // stream after the put, in addition to the using declaration.
            PutObjectRequest putObjectRequest = new PutObjectRequest  
            {  
                BucketName = AWS_S3_WM_INSTANCES_BUCKET_NAME,  
                Key = objectKey,  
                InputStream = stream,  
                ContentType = contentType,
                AutoCloseStream = true
            };  

            await _amazonS3.PutObjectAsync(putObjectRequest);
            
            fileUploadResponse.IsUploaded = true;
        }
        catch (Exception exception)
        {
            fileUploadResponse.IsUploaded = false;
            fileUploadResponse.ErrorMessage = exception.Message;
        }

        return fileUploadResponse;
    }

    public override async Task<FileDownloadResponse> DownloadFileAsync(string objectKey, string contentType, int? expiresIn_S)
    {
        FileDownloadResponse fileDownloadResponse = new FileDownloadResponse
        {
            ObjectKey = objectKey
        };

        try
        {
            // Copies the whole object into memory before returning, so a large file needs that
            // much memory.
            GetObjectResponse response = await _amazonS3.GetObjectAsync(AWS_S3_WM_INSTANCES_BUCKET_NAME, objectKey);
            await using MemoryStream ms = new MemoryStream();
            await response.ResponseStream.CopyToAsync(ms);
            
            fileDownloadResponse.Data = ms.ToArray();
            fileDownloadResponse.IsDownloaded = true;
        }
        catch (Exception exception)
        {
            fileDownloadResponse.IsDownloaded = false;
            fileDownloadResponse.ErrorMessage = exception.Message;
        }

        return fileDownloadResponse;
    }

    public override async Task<FileDeletionResponse> DeleteFileAsync(string objectKey)
    {
        FileDeletionResponse fileDeletionResponse = new FileDeletionResponse
        {
            ObjectKey = objectKey
        };

        try
        {
            // IsDeleted only means the call returned without throwing.
            await _amazonS3.DeleteObjectAsync(AWS_S3_WM_INSTANCES_BUCKET_NAME, objectKey);
            
            fileDeletionResponse.IsDeleted = true;
        }
        catch (Exception exception)
        {
            fileDeletionResponse.IsDeleted = false;
            fileDeletionResponse.ErrorMessage = exception.Message;
        }

        return fileDeletionResponse;
    }

    #endregion
}
