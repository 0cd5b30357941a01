/*
 * Reports for one object key whether deletion succeeded, plus any error message.
 */
namespace Allanor.WaveManager.Communication.Data.FileSharing
{
    public class FileDeletionResponse
    {
        public string ObjectKey { get; set; }
        public bool IsDeleted { get; set; }
        public string ErrorMessage { get; set; }
    }
}
