/*
 * Groups the samples of one function of one product into a chart series with a color and a BSSID.
 * Datas starts as an empty list.
 */
using System.Collections.Generic;

namespace Allanor.WaveManager.Shared.DTO.Records;

public class FunctionRecordSerieDTO
{
    public List<FunctionRecordDTO> Datas { get; set; } = new List<FunctionRecordDTO>();
    public string ProductId { get; set; }
    public int FunctionId { get; set; }
    private string _chartColor;
    public string ChartColor
    {
        get
        {
            return _chartColor;
        }
        // Null or empty input falls back to "#5C5C5C". The field stays null until the setter runs.
        set
        {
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
    public string Bssid { get; set; }
}
