/*
 * Scan mode codes numbered from 1. Casting an integer with no matching member still yields a
 * value, just an unnamed one.
 */
namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Snmp
{
    /// <summary>
    /// Source :
    /// https://community.arubanetworks.com/aruba/attachments/aruba/NMS/2318/2/HP-ICMP-WIRELESS-MISC-MIB.my
    /// </summary>
    public enum TypeScanMode
    {
        Unknown = 1,
        Infrastructure = 2,
        AdHoc = 3,
        Mesh = 4,
    }
}
