/*
 * Wireless mode codes; the numbering skips 4 and 5, jumping from Ad_Hoc to IEEE80211s.
 */
namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Telemetry {
    public enum EWirelessMode
    {
        Infra_Client = 0x1, 
        Access_Point = 0x2,
        Ad_Hoc = 0x3,
        IEEE80211s = 0x6,
        Repeater = 0x7,
        Isolating_AP = 0x8,
    }
}
