/*
 * Carries a formatted item id and the chart color to assign to it.
 */
namespace Allanor.WaveManager.Communication.Data.InterServiceRequests
{
    public class UpdateProductItemChartColorInterServiceRequest
    {
        public string FormattedId { get; set; }
        public string ChartColor { get; set; }
    }
}
