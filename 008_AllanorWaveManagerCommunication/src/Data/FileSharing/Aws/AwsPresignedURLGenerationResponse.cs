/*
 * Adds the generated presigned URL to the shared status code and message.
 */
namespace Allanor.WaveManager.Communication.Data.FileSharing.Aws
{
    public class AwsPresignedURLGenerationResponse : BaseAwsFileSharingOperationResponse
    {
        public string PresignedURL { get; set; }
    }
}
