/*
 * Carries one GNSS fix with its reception and production UTC times; every coordinate and motion
 * value is nullable.
 */
using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Shared.DTO.Status;

public class GnssStatusDTO
{
    public DateTime ReceptionDateTime_Utc { get; set; }
    public DateTime ProductionDateTime_Utc { get; set; }
    public required EGnssState GnssState { get; set; }
    /// <summary>
    /// Derived only from GnssState, so filling the coordinates never makes the position valid; any
    /// state other than Valid gives false.
    /// </summary>
    public bool IsPositionValid { get => GnssState == EGnssState.Valid; }
    public double? Latitude { get; set; }
    public double? Longitude { get; set; }
    public double? Altitude { get; set; }
    public double? Speed_Kmh { get; set; }
    public double? CourseDirection { get; set; }
}
