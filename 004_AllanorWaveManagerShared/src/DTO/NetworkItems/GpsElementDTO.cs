/*
 * Describes a GPS position report for an element: a validity flag, a UTC time, and decimal
 * latitude, longitude, altitude, speed, course and dimension. All values except the flag and the
 * id may be null.
 */
using System;

namespace Allanor.WaveManager.Shared.DTO.NetworkItems;

public class GpsElementDTO
{
    public int ElementId { get; set; }
    public bool IsPositionValid { get; set; }
    public DateTime? DateTime_Utc { get; set; }
    public decimal? Latitude { get; set; }
    public decimal? Longitude { get; set; }
    public decimal? Altitude { get; set; }
    public decimal? Speed { get; set; }
    public decimal? CourseDegree { get; set; }
    public int? Dimension { get; set; }
}
