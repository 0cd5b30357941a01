/*
 * Holds one timestamped sample of a function: reception and production UTC times, a numeric DateJS
 * value, an optional reading, connection state, and a BSSID with its chart color.
 */
using System;

namespace Allanor.WaveManager.Shared.DTO.Records
{
    public class FunctionRecordDTO
    {
        public const string DEFAULT_CHART_COLOR = "#5C5C5C";

        public int Id { get; set; }
        public DateTime ReceptionDateTime_Utc { get; set; }
        public DateTime ProductionDateTime_Utc { get; set; }
        public double DateJS { get; set; }
        public double? Value { get; set; }
        public bool IsConnected { get; set; }
        public string BSsid { get; set; }

        private string _bssidChartColort;

        public string BSsidChartColor
        {
            get
            {
                return _bssidChartColort;
            }
            // Null or empty input stores DEFAULT_CHART_COLOR. Before the setter first runs, the
            // getter returns null.
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    _bssidChartColort = DEFAULT_CHART_COLOR;
                }
                else
                {
                    _bssidChartColort = value;
                }
            }
        }
    }
}
