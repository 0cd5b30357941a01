/*
 * Reuses the high-volume collection update and adds an optional cap on top access points.
 */
namespace Allanor.WaveManager.Communication.Data.InterServiceRequests;

public class UpdateMultipleRoamingCollectionStatusesInterServiceRequest : UpdateMultipleHighVolumeDataCollectionStatusesInterServiceRequest
{
    public int? MaximumTopAccessPoints { get; set; }
}
