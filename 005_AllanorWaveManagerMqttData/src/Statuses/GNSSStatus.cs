using Allanor.WaveManager.Shared.Enums;

namespace Allanor.WaveManager.MqttData.Statuses
{
    /// <summary>
    /// GNSS fix report; the coordinates stay null when the product sends none.
    /// </summary>
    public class GNSSStatus : BaseStatus
    {
        #region Properties

        public string? PhysicalInterfaceName { get; set; }
        public EGnssState GNSSState { get; set; }

        // Shortcut for the position considered valid or not depending if the latitude is set and not 0
        public bool IsPositionValid => Latitude != null && Latitude != 0;
        public double? Longitude { get; set; }
        public double? Latitude { get; set; }
        public double? Altitude { get; set; }
        public double? Speed_Kmh { get; set; }
        public double? CourseDirection { get; set; }
        #endregion
    }
}
