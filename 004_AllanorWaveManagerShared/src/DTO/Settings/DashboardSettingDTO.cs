using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Shared.DTO.Settings
{
    /// <summary>
    /// One dashboard chart entry. OrderNumber positions it in the list, and Title defaults to empty
    /// rather than null.
    /// </summary>
    public class DashboardSettingDTO
    {
        #region Properties

        /// <summary>
        /// Dashboard chart unique identifier
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Dashboard chart position in list
        /// </summary>
        public int OrderNumber { get; set; }
        /// <summary>
        /// Dashboard chart type (functional type)
        /// </summary>
        public EDashboardSettingType Type { get; set; }
        /// <summary>
        /// Dashboard chart type (graphic type)
        /// </summary>
        public EDashboardChartType ChartType { get; set; }
        /// <summary>
        /// Is the dashboard chart displayed ?
        /// </summary>
        public bool IsDisplayed { get; set; }
        /// <summary>
        /// Dashboard chart title
        /// </summary>
        public string Title { get; set; } = string.Empty;

        #endregion
    }
}
