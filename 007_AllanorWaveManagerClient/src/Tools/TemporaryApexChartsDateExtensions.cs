namespace Allanor.WaveManager.Client
{
    /// <summary>
    /// TEMPORARY: the ApexCharts stand-in lacks this package extension yet; delete this file once
    /// stubs/ApexCharts has ToUnixTimeMilliseconds (milliseconds since the Unix epoch).
    /// </summary>
    public static class TemporaryApexChartsDateExtensions
    {
        public static long ToUnixTimeMilliseconds(this DateTime dateTime) => new DateTimeOffset(dateTime).ToUnixTimeMilliseconds();
    }
}
