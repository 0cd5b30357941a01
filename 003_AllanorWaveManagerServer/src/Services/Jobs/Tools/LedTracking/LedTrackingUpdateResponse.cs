/*
 * Result of an LED tracking update for one product: whether it was sent and an error text.
 */
namespace Allanor.WaveManager.Server.Services.Jobs.Tools.LedTracking
{
    public class LedTrackingUpdateResponse
    {
        public string ProductId { get; set; }

        public bool IsSent { get; set; }

        public string ErrorMessge { get; set; }
    }
}
