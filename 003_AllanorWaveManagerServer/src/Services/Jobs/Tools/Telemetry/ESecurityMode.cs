/*
 * Telemetry security mode codes 1 to 5, declared with int as the underlying type, unlike the TLV
 * enums.
 */
namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Telemetry {
    public enum ESecurityMode
    {
        None = 0x1,
        WEP = 0x2,
        WPA_WPA2_PSK = 0x3,
        WPA_WPA2 = 0x4,
        SAE = 0x5,
    }
}
