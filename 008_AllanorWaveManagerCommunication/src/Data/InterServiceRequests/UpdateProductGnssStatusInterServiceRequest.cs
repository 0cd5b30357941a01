/*
 * Carries a product id and the new GNSS status to apply, in a request between services.
 */
using Allanor.WaveManager.Data.Models.Statuses;

namespace Allanor.WaveManager.Communication.Data.InterServiceRequests
{
    public class UpdateProductGnssStatusInterServiceRequest
    {
        public string ProductId { get; set; }
        public GnssStatus GnssStatus { get; set; }
    }
}
