namespace Allanor.WaveManager.Shared.DTO.Records
{
    /// <summary>
    /// One chart point. SerieIdentifier groups points into series when data are not aggregated.
    /// </summary>
    public class ProductItemRecordDTO
    {
        /// <summary>
        /// Fallback color used when an empty series color is assigned.
        /// </summary>
        public const string DEFAULT_CHART_COLOR = "#5C5C5C";

        #region Properties

        /// <summary>
        /// Item unique identifier
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Date and time of reception of the item on the WAVE Manager server
        /// </summary>
        public DateTime DateTime_Utc { get; set; }
        /// <summary>
        /// Serie identifier (for chart) (eg: wired port: Port0, etc.)
        /// </summary>
        public string? SerieIdentifier { get; set; }
        /// <summary>
        /// Chart color date (by category, SINR...)
        /// </summary>
        private string? _serieChartColort;
        /// <summary>
        /// The getter returns null until a value is set. After any set, it is never empty.
        /// </summary>
        public string? SerieChartColor
        {
            get => _serieChartColort;
            set
            {
                if (string.IsNullOrEmpty(value)) _serieChartColort = DEFAULT_CHART_COLOR;
                else _serieChartColort = value;
            }
        }
        /// <summary>
        /// value of item
        /// </summary>
        public double? Value { get; set; }

        #endregion
    }
}
