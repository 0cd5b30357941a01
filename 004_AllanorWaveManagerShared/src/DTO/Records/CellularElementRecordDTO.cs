using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.Shared.DTO.Records
{
    /// <summary>
    /// Cellular sample. Signal fields are nullable, so a missing metric stays null rather than 0.
    /// </summary>
    public class CellularElementRecordDTO
    {
        /// <summary>
        /// Chart colors chosen per SIM by SIMChartColor.
        /// </summary>
        public const string DEFAULT_CHART_COLOR_SIM_1 = "#ff0000";
        public const string DEFAULT_CHART_COLOR_SIM_2 = "#0b57d0";

        #region Properties

        /// <summary>
        /// Record unique identifier
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Record date and time of reception on WAVE Manager server
        /// </summary>
        public DateTime ReceptionDateTime_Utc { get; set; }
        /// <summary>
        /// Record date and time of production on WAVE device
        /// </summary>
        public DateTime ProductionDateTime_Utc { get; set; }
        /// <summary>
        /// Current control unit SIM 
        /// </summary>
        public ECurrentSim CurrentSim { get; set; }
        /// <summary>
        /// SIM 1 or 2 chart color date (previous color in light theme - new color in dark theme)
        /// </summary>
        public string SIMChartColor
        {
            get
            {
                // Only Sim2 gets the second color. Every other ECurrentSim value falls back to the
                // SIM 1 color.
                return CurrentSim == ECurrentSim.Sim2 ? DEFAULT_CHART_COLOR_SIM_2 : DEFAULT_CHART_COLOR_SIM_1;
            }
        }
        /// <summary>
        /// Current control unit signal strength 
        /// </summary>
        public int? Signal_dBm { get; set; }
        /// <summary>
        /// Current control unit received signal power
        /// </summary>
        public int? RSRP_dBm { get; set; }
        /// <summary>
        /// Current control unit received signal quality
        /// </summary>
        public int? RSRQ_dB { get; set; }
        /// <summary>
        /// Current control unit received signal over interference and noise
        /// </summary>
        public int? SINR_dB { get; set; }
        /// <summary>
        /// Consumption graph, accumulated consumption over one hour
        /// </summary>
        public ulong? DataCount { get; set; }
        /// <summary>
        /// Current control unit state 
        /// </summary>
        public ERegisterState RegisterState { get; set; }
        /// <summary>
        /// Current control unit SIM selection mode
        /// </summary>
        public ESimSwitchMode SimSwitchMode { get; set; }
        /// <summary>
        /// Current control unit operator
        /// </summary>
        public string? Operator { get; set; }
        /// <summary>
        /// Label identifier unique
        /// </summary>
        public int CellularElementId { get; set; }
        /// <summary>
        /// Product (WAVE) unique identifier
        /// </summary>
        public string? ProductId { get; set; }
        /// <summary>
        /// Current control unit IMEI
        /// </summary>
        public string IMEI { get; set; } = string.Empty;
        /// <summary>
        /// Current control unit model 
        /// </summary>
        public string CellularModel { get; set; } = string.Empty;
        /// <summary>
        /// Current control unit mac address
        /// </summary>
        public string MacAddress { get; set; } = string.Empty;

        #endregion
    }
}
