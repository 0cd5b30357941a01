namespace Allanor.WaveManager.Shared.DTO.Records
{
    /// <summary>
    /// Chart series of cellular samples for one cellular element. ChartColor has no fallback and
    /// may be null.
    /// </summary>
    public class CellularElementRecordSerieDTO
    {
        #region Properties

        /// <summary>
        /// Product (WAVE) unique identifier
        /// </summary>
        public string? ProductId { get; set; }
        /// <summary>
        /// Label identifier unique
        /// </summary>
        public int CellularElementId { get; set; }
        /// <summary>
        /// Chart color date (by category, SINR...)
        /// </summary>
        public string? ChartColor { get; set; }
        /// <summary>
        /// List of records serie
        /// </summary>
        public List<CellularElementRecordDTO> Datas { get; set; } = [];

        #endregion
    }
}
