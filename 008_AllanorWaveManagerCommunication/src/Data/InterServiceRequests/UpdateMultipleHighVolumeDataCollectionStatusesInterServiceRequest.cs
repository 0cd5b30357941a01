/*
 * Extends the bulk update with an active flag and an optional Duration_H for high-volume data
 * collection.
 */
namespace Allanor.WaveManager.Communication.Data.InterServiceRequests;

public class UpdateMultipleHighVolumeDataCollectionStatusesInterServiceRequest : MultipleUpdateOperationInterServiceRequest
{
    public bool IsActive { get; set; }
    public int? Duration_H { get; set; }
}
