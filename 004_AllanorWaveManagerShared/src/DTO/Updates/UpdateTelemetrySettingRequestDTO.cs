/*
 * Requests a telemetry setting update for the listed products, with an optional UTC time.
 */
using System;

namespace Allanor.WaveManager.Shared.DTO.Updates
{
    public class UpdateTelemetrySettingRequestDTO
    {
        public string[] ProductIds { get; set; }
        public DateTime? PredictedDateTime_Utc { get; set; }
    }
}
