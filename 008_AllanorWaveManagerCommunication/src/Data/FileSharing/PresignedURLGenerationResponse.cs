/*
 * Reports for one object key the generated presigned URL, whether generation succeeded, and any
 * error message.
 */
namespace Allanor.WaveManager.Communication.Data.FileSharing
{
    public class PresignedURLGenerationResponse
    {
        public string ObjectKey { get; set; }
        public string PresignedURL { get; set; }
        public bool IsGenerated { get; set; }
        public string ErrorMessage { get; set; }
    }
}
