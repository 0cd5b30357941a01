using Allanor.WaveManager.Shared.Enums;
using Allanor.WaveManager.Shared.Extensions;

namespace Allanor.WaveManager.Shared.DTO.Records
{
    /// <summary>
    /// GNSS sample. The coordinates are nullable and are meaningful only when IsPositionValid is
    /// true.
    /// </summary>
    public class GnssRecordDTO
    {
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
        /// Label state (No sinal, in search, valid)
        /// </summary>
        public EGnssState GnssState { get; set; }
        /// <summary>
        /// Is the GPS position received valid ?
        /// </summary>
        public bool IsPositionValid { get => GnssState == EGnssState.Valid; }
        /// <summary>
        /// GPS latitude (south: less than 0; north: greater than 0)
        /// </summary>
        public double? Latitude { get; set; }
        /// <summary>
        /// GPS longitude (west: less than 0; east: greater than 0)
        /// </summary>
        public double? Longitude { get; set; }
        /// <summary>
        /// GPS altitude in meters (above sea level)
        /// </summary>
        public double? Altitude { get; set; }
        /// <summary>
        /// GPS speed in kilometers per hour
        /// </summary>
        public double? Speed_Kmh { get; set; }
        /// <summary>
        /// GPS direction on a 360 degree compass starting from North and rotating clockwise in degree
        /// </summary>
        public double? CourseDirection { get; set; }
        /// <summary>
        /// Product (WAVE) unique identifier
        /// </summary>
        public string? ProductId { get; set; }

        #endregion
    }
}
