/*
 * Names which kind of reference configuration to upload and the product id it belongs to.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Communication.Data.InterServiceRequests
{
    public class UploadReferenceConfigurationInterServiceRequest
    {
        public EReferenceConfigurationType Type { get; set; }
        public string ProductId { get; set; }
    }
}
