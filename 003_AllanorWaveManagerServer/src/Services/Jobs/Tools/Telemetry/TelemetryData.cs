/*
 * Carries one product's telemetry: an identifier, optional product data, and five lists of GPS,
 * function, roaming, association and mesh link entries, each created empty so items can be added
 * without a null check.
 */
using System.Collections.Generic;

namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Telemetry
{
    public class TelemetryData
    {
        public string? ProductId { get; set; }

        public TelemetryProductData? TelemetryProductData { get; set; }

        public List<TelemetryGpsState> TelemetryGpsStates { get; set; } = new();
        public List<TelemetryFunctionState> TelemetryFunctionStates { get; set; } = new();
        public List<TelemetryFunctionState> TelemetryRoamingDatas { get; set; } = new();
        public List<TelemetryFunctionState> TelemetryAssociations { get; set; } = new();
        public List<TelemetryMeshLinkData> TelemetryMeshLinks { get; set; } = new();
    }
}
