/*
 * Wireless security type codes numbered 1 to 7. An integer outside that range still casts to an
 * unnamed value rather than failing.
 */
namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp
{
    /// <summary>
    /// Source :
    /// https://community.arubanetworks.com/aruba/attachments/aruba/NMS/2318/2/HP-ICMP-WIRELESS-MISC-MIB.my
    /// </summary>
    public enum TypeSecurity
    {
        NONE = 1,
        WEP = 2,
        WPA_WPA2_PSK = 3,
        WPA_WPA2 = 4,
        WPA3_PSK = 5,
        WPA3 = 6,
        OWE = 7,
    }
}
