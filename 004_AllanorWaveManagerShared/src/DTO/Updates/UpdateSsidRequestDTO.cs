/*
 * Requests an SSID change for the listed products from an old SSID to a new one. The security key
 * and its mode are optionally changeable, and a UTC time may be predicted.
 */
using System;

namespace Allanor.WaveManager.Shared.DTO.Updates
{
    public class UpdateSsidRequestDTO
    {
        public string[] ProductIds { get; set; }
        public string OldSsid { get; set; }
        public string NewSsid { get; set; }
        public bool CanModifySecurityKey { get; set; }
        public string SecurityKey { get; set; }
        public int SecurityKeyMode { get; set; }
        public DateTime? PredictedDateTime_Utc { get; set; }
    }
}
