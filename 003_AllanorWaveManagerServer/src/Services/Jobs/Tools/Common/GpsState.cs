/*
 * GPS position state built from either an SNMP or a telemetry source object by copying each public
 * property into the property of the same name here. Properties with no same-named source property
 * keep their defaults, such as 0 for the coordinates. IsGpsDataValid reports whether the copied
 * Status equals the one status value treated as valid.
 */
using Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp;
using Allanor.WaveManager.Server.Services.Jobs.Tools.Telemetry;
using Allanor.WaveManager.Shared.Enums;
using System;
using System.Linq;
using System.Reflection;

namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Common
{
    public class GpsState
    {
        /// <summary>
        /// The only Status value for which IsGpsDataValid returns true.
        /// </summary>
        private const int VALID_GPS_STATUS = 2;

        public DateTime? ProductionDateTime_Utc { get; set; }

        public DateTime ReceptionDateTime_Utc { get; set; }

        public int Status { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double Altitude { get; set; }

        public double Speed { get; set; }

        public double CourseDirection { get; set; }

        public double Dimension { get; set; }

        /// <summary>
        /// Copies SNMP GPS data by property name; source properties with no match here are ignored.
        /// </summary>
        public GpsState(SnmpGpsElementState snmpGpsElementState)
        {
            //Copy all SnmpGpsElementState data in GpsState instance
            PropertyInfo[] sourceProperties = snmpGpsElementState.GetType().GetProperties();

            foreach (PropertyInfo sourceProp in sourceProperties)
            {
                // Looks up the destination by name through reflection, once for each source
                // property.
                PropertyInfo destinationProp = this.GetType().GetProperties().Where(p => p.Name == sourceProp.Name).FirstOrDefault();

                if (destinationProp != null && destinationProp.GetType().Name == sourceProp.GetType().Name)
                {
                    destinationProp.SetValue(this, sourceProp.GetValue(snmpGpsElementState));
                }
            }
        }

        /// <summary>
        /// Same name-based copy, applied to telemetry GPS data.
        /// </summary>
        public GpsState(TelemetryGpsState telemetryGpsState)
        {
            //Copy all TelemetryGpsState data in GpsState instance
            PropertyInfo[] sourceProperties = telemetryGpsState.GetType().GetProperties();

            foreach (PropertyInfo sourceProp in sourceProperties)
            {
                PropertyInfo destinationProp = this.GetType().GetProperties().Where(p => p.Name == sourceProp.Name).FirstOrDefault();

                if (destinationProp != null && destinationProp.GetType().Name == sourceProp.GetType().Name)
                {
                    destinationProp.SetValue(this, sourceProp.GetValue(telemetryGpsState));
                }
            }
        }

        /// <summary>
        /// True only when Status equals VALID_GPS_STATUS; any other value, for example 0 or 1,
        /// gives false even if coordinates were copied.
        /// </summary>
        public bool IsGpsDataValid
        {
            get
            {
                return Status == VALID_GPS_STATUS;
            }
        }
    }
}
