/*
 * Sets the chart color of one element picked by its formatted id.
 */
namespace Allanor.WaveManager.Communication.Data.InterServiceRequests;

public class UpdateElementChartColorInterServiceRequest
{
    public string? FormattedId { get; set; }
    public string? ChartColor { get; set; }
}
