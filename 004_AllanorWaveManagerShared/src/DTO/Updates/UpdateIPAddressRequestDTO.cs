/*
 * Requests new IP settings: a map from product id to new address, plus a shared gateway, mask,
 * DHCP flag and optional time. Credentials default to empty strings.
 */
using System;
using System.Collections.Generic;

namespace Allanor.WaveManager.Shared.DTO.Updates
{
    public class UpdateIPAddressRequestDTO
    {
        public Dictionary<string, string> ProductId2ProductIPAddresses { get; set; }
        public string GateWay { get; set; }
        public bool IsDhcpEnabled { get; set; }
        public string Mask { get; set; }
        public DateTime? PredictedDateTime_Utc { get; set; }
        public string Password { get; set; } = "";
        public string UserName { get; set; } = "";
    }
}
