/*
 * Extends the bulk update with an active flag and an optional Duration_M for LED tracking.
 */
namespace Allanor.WaveManager.Communication.Data.InterServiceRequests;

public class UpdateMultipleLedTrackingStatusesInterServiceRequest : MultipleUpdateOperationInterServiceRequest
{
    public bool IsActive { get; set; }
    public int? Duration_M { get; set; }
}
