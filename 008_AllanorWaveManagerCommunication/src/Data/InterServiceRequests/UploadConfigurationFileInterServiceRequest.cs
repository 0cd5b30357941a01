/*
 * Plain mutable holder for three string values, with no validation or behavior of its own.
 */
namespace Allanor.WaveManager.Communication.Data.InterServiceRequests
{
    public class UploadConfigurationFileInterServiceRequest
    {
        public string ProductId { get; set; }
        public string ObjectKey { get; set; }
        public string LocalProductOrigin { get; set; }

        /// <summary>
        /// Sets nothing, so each property stays null until a caller assigns it.
        /// </summary>
        public UploadConfigurationFileInterServiceRequest()
        {
        }
    }
}
