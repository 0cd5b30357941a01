/*
 * Reports one object key's download success, its downloaded bytes and any error message.
 */
namespace Allanor.WaveManager.Communication.Data.FileSharing
{
    public class FileDownloadResponse
    {
        public string ObjectKey { get; set; }
        public bool IsDownloaded { get; set; }
        public byte[] Data { get; set; }
        public string ErrorMessage { get; set; }
    }
}
