/*
 * Holds two shared static channel markers: unknown is -1 and auto is 0.
 */
namespace Allanor.WaveManager.Client.Components.DashboardChartComponents
{
    public static class StaticDashboardFields
    {
        public static int UNKNOWN_CHANNEL = -1;
        public static int AUTO_CHANNEL = 0;
    }
}
