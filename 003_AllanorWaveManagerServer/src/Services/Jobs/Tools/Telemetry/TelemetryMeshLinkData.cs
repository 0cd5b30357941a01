/*
 * Holds one decoded mesh-survey entry, keyed by its destination MAC address, and derives a single
 * status from its four state flags.
 */
using Allanor.WaveManager.Shared.Enums;
using System;

namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Telemetry
{
    public class TelemetryMeshLinkData
    {
        public string ProductId { get; set; }

        public DateTime ProductionDateTime_Utc { get; set; }

        public DateTime ReceptionDateTime_Utc { get; set; }

        public int Metric { get; set; }

        public int DiscoveryTimeOut { get; set; }

        public int DiscoveryRetries { get; set; }

        public bool IsMeshLinkActive { get; set; }

        public bool IsMeshLinkResolving { get; set; }

        public bool IsMeshLinkResolved { get; set; }

        public bool IsMeshLinkFixed { get; set; }

        /// <summary>
        /// Flags are checked in a fixed priority: Active, then Resolving, then Fixed, then
        /// Resolved. Example: Resolving and Fixed both true gives Resolving, Fixed and Resolved
        /// both true gives Fixed, and no flag set gives None.
        /// </summary>
        public EMeshStatus Status
        {
            get
            {
                if (IsMeshLinkActive == true)
                {
                    return EMeshStatus.Active;
                }

                if (IsMeshLinkResolving == true)
                {
                    return EMeshStatus.Resolving;
                }

                if (IsMeshLinkFixed == true)
                {
                    return EMeshStatus.Fixed;
                }

                if (IsMeshLinkResolved == true)
                {
                    return EMeshStatus.Resolved;
                }

                return EMeshStatus.None;
            }
        }

        public bool IsDnsValid { get; set; }

        public int WlanIndex { get; set; }

        /// <summary>
        /// Set from Destination_MAC and used to replace duplicate entries within one package.
        /// </summary>
        public string MACAddress { get; set; }

        public string NextHop { get; set; }

        public string PhysicalName { get; set; }

        public string MeshId { get; set; }

    }
}
