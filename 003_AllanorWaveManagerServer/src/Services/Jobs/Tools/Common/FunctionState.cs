/*
 * Unified radio function state built from either an SNMP or a telemetry source object. Each
 * constructor copies every public property of the source into the property with the same name
 * here; properties without a same-named source keep their defaults. After the copy,
 * CheckConnectionStatus clears Signal_dBm for a disconnected function, so no signal level is
 * reported for it.
 */
using Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp;
using Allanor.WaveManager.Server.Services.Jobs.Tools.Telemetry;
using Allanor.WaveManager.Shared.Enums;
using System;
using System.Linq;
using System.Reflection;

namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Common
{
    public class FunctionState
    {
        public DateTime? ProductionDateTime_Utc { get; set; }

        public DateTime ReceptionDateTime_Utc { get; set; }

        public int Noise { get; set; }

        public string? Ssid { get; set; }

        public string? BSsid { get; set; }

        public string? Name { get; set; }

        public string? PhysicalName { get; set; }

        public string? PhysicalLabel { get; set; }

        public ETypeRole Role { get; set; }

        public int Channel { get; set; }

        public EFunctionSecurity Security { get; set; }

        public bool IsConnected { get; set; }

        public int? AssociationsNumber { get; set; }

        public int? SignalPrct { get; set; }

        public int? Signal_dBm { get; set; }

        public string MACAddress { get; set; }

        public int Snr_dB { get; set; }

        public int Frequency_Mhz { get; set; }

        public int SignalQuality { get; set; }

        public int Throughput_Kbps { get; set; }

        public ERoamingType RoamingType { get; set; }

        public int Index { get; set; }

        public EWifiBandType Band { get; set; }

        public int? InterfaceIndex { get; set; }

        public bool IsIsolatingAP { get; set; }

        /// <summary>
        /// Setter is internal, so outside this assembly the value can only come from the
        /// constructors' copy.
        /// </summary>
        public int SecurityMode { get; internal set; }

        public int Enable { get; internal set; }

        public int EltPhy { get; internal set; }

        /// <summary>
        /// Null marker assigned to Signal_dBm when the function is not connected.
        /// </summary>
        public static int? NullSignal_dBm => null;

        /// <summary>
        /// Builds the state from an SNMP reading; a source property whose name has no match here is
        /// skipped.
        /// </summary>
        public FunctionState(SnmpFunctionState snmpFunctionState)
        {
            //Copy all SnmpFunctionState data in FunctionState instance
            PropertyInfo[] sourceProperties = snmpFunctionState.GetType().GetProperties();

            foreach (PropertyInfo sourceProp in sourceProperties)
            {
                // The destination property list is fetched again by reflection and searched by
                // name for each source property.
                PropertyInfo destinationProp = this.GetType().GetProperties().Where(p => p.Name == sourceProp.Name).FirstOrDefault();

                if (destinationProp != null && destinationProp.GetType().Name == sourceProp.GetType().Name)
                {
                    destinationProp.SetValue(this, sourceProp.GetValue(snmpFunctionState));
                }
            }

            // Must run after the copy so that it overrides a copied signal value; for example,
            // IsConnected false with a copied Signal_dBm of -65 leaves Signal_dBm null.
            CheckConnectionStatus();
        }

        /// <summary>
        /// Same name-based copy as the SNMP constructor, applied to a telemetry reading.
        /// </summary>
        public FunctionState(TelemetryFunctionState telemetryFunctionState)
        {
            //Copy all TelemetryFunctionState data in FunctionState instance
            PropertyInfo[] sourceProperties = telemetryFunctionState.GetType().GetProperties();

            foreach (PropertyInfo sourceProp in sourceProperties)
            {
                PropertyInfo destinationProp = this.GetType().GetProperties().Where(p => p.Name == sourceProp.Name).FirstOrDefault();

                if (destinationProp != null && destinationProp.GetType().Name == sourceProp.GetType().Name)
                {
                    destinationProp.SetValue(this, sourceProp.GetValue(telemetryFunctionState));
                }
            }

            // Applied last here too, so a disconnected telemetry function also ends with a null
            // Signal_dBm.
            CheckConnectionStatus();
        }

        private void CheckConnectionStatus()
        {
            if (IsConnected == false)
            {
                Signal_dBm = NullSignal_dBm;
            }
        }
    }
}
