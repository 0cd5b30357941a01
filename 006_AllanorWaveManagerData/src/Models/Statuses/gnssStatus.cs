/*
 * Holds one GNSS fix, with position validity derived from GnssState, and treats two fixes as equal
 * when they lie close enough in space.
 */
using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Tools;

namespace Allanor.WaveManager.Data.Models.Statuses;
public class GnssStatus : BaseStatusModel<GnssStatus>
{
	#region Properties

	public EGnssState GnssState { get; set; }
	public bool IsPositionValid => GnssState == EGnssState.Valid;
	public double? Latitude { get; set; }
	public double? Longitude { get; set; }
	public double? Altitude { get; set; }
	public double? Speed_Kmh { get; set; }
	public double? CourseDirection { get; set; }

	#endregion

	#region Methodes

	public override bool IsStatusEquals(GnssStatus gnssStatus)
	{
		// Missing coordinates are read as 0 before the distance is taken, and arguments go as both
		// latitudes then both longitudes; GnssState, Altitude, Speed_Kmh and CourseDirection play
		// no part in the result.
		var distance = GnssTools.GetGnssDistance(Latitude.GetValueOrDefault(), gnssStatus.Latitude.GetValueOrDefault(),
												Longitude.GetValueOrDefault(), gnssStatus.Longitude.GetValueOrDefault());

		return distance <= GnssTools.SAME_POISTION_TOLERENCE_RADIUS_M;
	}

	#endregion
}
