/*
 * SNMP request that renames an SSID from OldSsid to NewSsid, with an optional security key and key
 * mode gated by CanModifySecurityKey.
 */
namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp
{
    public class SnmpSsidUpdateRequest : SnmpRequest
    {
        public string? OldSsid { get; set; }

        public string? NewSsid { get; set; }

        public bool CanModifySecurityKey { get; set; }

        public int SecurityKeyMode { get; set; }

        public string? SecurityKey { get; set; }
    }
}
