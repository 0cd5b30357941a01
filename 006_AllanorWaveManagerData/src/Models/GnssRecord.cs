/*
 * Row in the GnssRecord table holding a GNSS state together with optional position, altitude,
 * speed and course values.
 */
using Allanor.WaveManager.Shared.Enums;
using System.ComponentModel.DataAnnotations.Schema;

namespace Allanor.WaveManager.Data.Models
{
    [Table(nameof(GnssRecord))]
    public class GnssRecord : BaseProductBigDataModel
    {
        public EGnssState GnssState { get; set; }
        /// <summary>
        /// These are nullable, so a row can store its state while any of them is absent.
        /// </summary>
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
        public double? Altitude { get; set; }
        public double? Speed_Kmh { get; set; }
        public double? CourseDirection { get; set; }
    }
}
