namespace Allanor.WaveManager.Shared.DTO.Records;

/// <summary>
/// A chart series of records for one wireless interface of one product.
/// </summary>
public class WirelessInterfaceRecordSerieDTO
{
    private string? _chartColor;

    /// <summary>
    /// Get/set the parent wireless interface's product id.
    /// </summary>
    public string ProductId { get; set; }

    /// <summary>
    /// Get/set the parent wireless interface's id.
    /// </summary>
    public int WirelessInterfaceId { get; set; }

    /// <summary>
    /// Get/set the chart color for this serie
    /// </summary>
    public string ChartColor
    {
        get
        {
            return _chartColor;
        }
        set
        {
            // Null or empty falls back to the same grey as
            // WirelessInterfaceRecordDTO.DEFAULT_CHART_COLOR. Keep the two values aligned.
            if (string.IsNullOrEmpty(value))
            {
                _chartColor = "#5C5C5C";
            }
            else
            {
                _chartColor = value;
            }
        }
    }

    /// <summary>
    /// Get/set the current wireless interface record
    /// </summary>
    public List<WirelessInterfaceRecordDTO> Datas { get; set; } = [];
}
