/*
 * Carries a formatted wireless interface id and the chart color to assign.
 */
namespace Allanor.WaveManager.Communication.Data.InterServiceRequests
{
    public class UpdateWirelessInterfaceChartColorInterServiceRequest
    {
        public string FormattedId { get; set; }
        public string ChartColor { get; set; }
    }
}
