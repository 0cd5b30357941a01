namespace Allanor.WaveManager.Shared.Tools;

public static class MathTools
{
    /// <summary>
    /// Null stays null; other values use Math.Round's default banker's rounding, so 2.5 becomes 2.
    /// </summary>
    public static int? Round(double? value)
    {
        if (value != null) return (int)Math.Round(value.Value);

        return null;
    }


    /// <summary>
    /// Largest-Triangle-Three-Buckets downsampling: keeps the first and last points and one point
    /// per bucket between them, the one forming the largest triangle with the previously kept point
    /// and the next bucket's average.
    /// </summary>
    public static IEnumerable<Tuple<double, double>> GetLargestTriangleThreeBuckets(List<Tuple<double, double>> data,
        int threshold)
    {
        var dataLength = data.Count;
        // Input is returned unchanged when it already fits or the threshold is 0; a threshold of 1
        // or 2 still reaches the bucket math.
        if (threshold >= dataLength || threshold == 0) return data; // Nothing to do

        var sampled = new List<Tuple<double, double>>(threshold);

        // Bucket size. Leave room for start and end data points
        var every = (double)(dataLength - 2) / (threshold - 2);
        var a = 0; // Initially a is the first point in the triangle
        var maxAreaPoint = new Tuple<double, double>(0, 0);
        var nextA = 0;

        sampled.Add(data[a]); // Always add the first point

        for (var i = 0; i < threshold - 2; i++)
        {
            // Calculate point average for next bucket (containing c)
            double avgX = 0;
            double avgY = 0;
            var avgRangeStart = (int)(Math.Floor((i + 1) * every) + 1);
            var avgRangeEnd = (int)(Math.Floor((i + 2) * every) + 1);
            // The final average bucket is clamped to the end of the data.
            avgRangeEnd = avgRangeEnd < dataLength ? avgRangeEnd : dataLength;

            var avgRangeLength = avgRangeEnd - avgRangeStart;

            for (; avgRangeStart < avgRangeEnd; avgRangeStart++)
            {
                avgX += data[avgRangeStart].Item1;
                avgY += data[avgRangeStart].Item2;
            }

            avgX /= avgRangeLength;
            avgY /= avgRangeLength;

            // Get the range for this bucket
            var rangeOffs = (int)(Math.Floor(i * every) + 1);
            var rangeTo = (int)(Math.Floor((i + 1) * every) + 1);

            // Point a
            var pointAX = data[a].Item1;
            var pointAY = data[a].Item2;

            var maxArea = -1d;

            for (; rangeOffs < rangeTo; rangeOffs++)
            {
                // Calculate triangle area over three buckets
                var area = Math.Abs(
                    (pointAX - avgX) * (data[rangeOffs].Item2 - pointAY) -
                    (pointAX - data[rangeOffs].Item1) * (avgY - pointAY)
                ) * 0.5;

                // Strict comparison keeps the first point on ties.
                if (area > maxArea)
                {
                    maxArea = area;
                    maxAreaPoint = data[rangeOffs];
                    nextA = rangeOffs; // Next a is this b
                }
            }

            sampled.Add(maxAreaPoint); // Pick this point from the bucket
            a = nextA; // This a is the next a (chosen b)
        }

        sampled.Add(data[dataLength - 1]); // Always add last

        return sampled;
    }
}
