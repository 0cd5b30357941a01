/*
 * Computes the great-circle distance in metres with the haversine formula on a sphere of radius
 * 6371 km. The parameters are ordered old and new latitude, then old and new longitude, rather
 * than grouped as point pairs.
 */
namespace Allanor.WaveManager.Shared.Tools;

public static class GnssTools
{
    public static double SAME_POISTION_TOLERENCE_RADIUS_M = 10; 
    
    public static double GetGnssDistance(double oldLatitude, double newLatitude, double oldLongitude, double newLongitude)
    {
        const double earthRadius = 6371;

        // Calculate the delta between each point
        var deltaLatitude = DegreesToRadians(newLatitude - oldLatitude);
        var deltaLongitude = DegreesToRadians(newLongitude - oldLongitude);

        var a1 = Math.Sin(deltaLatitude / 2) * Math.Sin(deltaLatitude / 2) +
                 Math.Cos(DegreesToRadians(oldLatitude)) * Math.Cos(DegreesToRadians(newLatitude)) *
                 Math.Sin(deltaLongitude / 2) * Math.Sin(deltaLongitude / 2);
        // c is the central angle in radians. Two points 0.001 degrees of latitude apart at the
        // same longitude give about 111 metres.
        var c = 2 * Math.Atan2(Math.Sqrt(a1), Math.Sqrt(1 - a1));
        var distance = earthRadius * c;
        distance *= 1000; // Distance in metres
        return distance;
    }

    public static double DegreesToRadians(double degrees)
    {
        return degrees * Math.PI / 180;
    }
}
