/*
 * Holds one decoded GPS entry, with position and motion as doubles and both timestamps aligned by
 * the datagram's clock offset.
 */
namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Telemetry
{
    public class TelemetryGpsState
    {

        public DateTime ProductionDateTime_Utc { get; set; } // RECEIVED BY PRODUCT

        public DateTime ReceptionDateTime_Utc { get; set; } // RECEIVED BY SERVER

        /// <summary>
        /// The raw byte from the Gps_Status tag, or 0 when the tag is absent.
        /// </summary>
        public int Status { get; set; } // fix_status

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double Altitude { get; set; }

        public double Speed { get; set; }

        public double CourseDirection { get; set; } // Vehicle Direction
    }
}
