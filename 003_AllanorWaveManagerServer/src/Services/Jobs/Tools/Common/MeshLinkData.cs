/*
 * Mesh link state built from either an SNMP or a telemetry source object by copying each public
 * property into the property of the same name here. Properties whose names do not appear on the
 * source keep their defaults, so ProductId or MeshId remain null when the source has no such
 * property. The two constructors differ only in the source type they read.
 */
using Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp;
using Allanor.WaveManager.Server.Services.Jobs.Tools.Telemetry;
using Allanor.WaveManager.Shared.Enums;
using System;
using System.Linq;
using System.Reflection;

namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Common
{
    public class MeshLinkData
    {
        /// <summary>
        /// Filled only if the source has a property with this name; otherwise it stays null.
        /// </summary>
        public string ProductId { get; set; }

        public int Index { get; set; }

        public string? MACAddress { get; set; }

        public string? NextHop { get; set; }

        public string? PhysicalName { get; set; }

        public int Metric { get; set; }

        public int DiscoveryTimeOut { get; set; }

        public int DiscoveryRetries { get; set; }

        public EMeshStatus Status { get; set; }

        public bool IsDnsValid { get; set; }

        public string MeshId { get; set; }

        public int WlanIndex { get; set; }

        /// <summary>
        /// Non-nullable here, so without a same-named source value it stays at DateTime.MinValue.
        /// </summary>
        public DateTime ProductionDateTime_Utc { get; set; }

        public DateTime ReceptionDateTime_Utc { get; set; }

        /// <summary>
        /// Copies SNMP mesh link data by matching property names; unmatched source properties are
        /// skipped.
        /// </summary>
        public MeshLinkData(SnmpMeshLinkData snmpMeshLinkData)
        {
            //Copy all SnmpMeshLinkData data in MeshLinkData instance
            PropertyInfo[] sourceProperties = snmpMeshLinkData.GetType().GetProperties();

            foreach (PropertyInfo sourceProp in sourceProperties)
            {
                // The destination property is found by a reflection lookup by name, repeated for
                // every source property.
                PropertyInfo destinationProp = this.GetType().GetProperties().Where(p => p.Name == sourceProp.Name).FirstOrDefault();

                if (destinationProp != null && destinationProp.GetType().Name == sourceProp.GetType().Name)
                {
                    destinationProp.SetValue(this, sourceProp.GetValue(snmpMeshLinkData));
                }
            }
        }

        /// <summary>
        /// Same name-based copy, applied to telemetry mesh link data.
        /// </summary>
        public MeshLinkData(TelemetryMeshLinkData telemetryMeshLinkData)
        {
            //Copy all TelemetryMeshLinkData data in MeshLinkData instance
            PropertyInfo[] sourceProperties = telemetryMeshLinkData.GetType().GetProperties();

            foreach (PropertyInfo sourceProp in sourceProperties)
            {
                PropertyInfo destinationProp = this.GetType().GetProperties().Where(p => p.Name == sourceProp.Name).FirstOrDefault();

                if (destinationProp != null && destinationProp.GetType().Name == sourceProp.GetType().Name)
                {
                    destinationProp.SetValue(this, sourceProp.GetValue(telemetryMeshLinkData));
                }
            }
        }
    }
}
