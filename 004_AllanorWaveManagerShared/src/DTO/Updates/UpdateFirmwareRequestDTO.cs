/*
 * Requests a firmware update for the listed products, with an optional predicted UTC time and a
 * password.
 */
using System;

namespace Allanor.WaveManager.Shared.DTO.Updates
{
    public class UpdateFirmwareRequestDTO
    {
        public string[] ProductIds { get; set; }
        public DateTime? PredictedDateTime_Utc { get; set; }
        public string Password { get; set; }    
    }
}
