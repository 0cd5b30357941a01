/*
 * Reports for one object key whether upload succeeded, plus any error message.
 */
namespace Allanor.WaveManager.Communication.Data.FileSharing
{
    public class FileUploadResponse
    {
        public string ObjectKey { get; set; }
        public bool IsUploaded { get; set; }
        public string ErrorMessage { get; set; }
    }
}
