/*
 * Compares IPv4 addresses by packing each address's first four bytes into an unsigned 32-bit
 * number, most significant byte first, and comparing those numbers, so ordering follows
 * dotted-quad order.
 */
using System.Net;

namespace Allanor.WaveManager.Client.Helpers
{
    public class IPAdressHelper
    {
        public static bool AreEqual(IPAddress IPAddr1, IPAddress IPAddr2)
        {
            return IPAddressToLongBackwards(IPAddr1) == IPAddressToLongBackwards(IPAddr2);
        }

        public static bool IsGreater(IPAddress ToCompare, IPAddress CompareAgainst)
        {
            return IPAddressToLongBackwards(ToCompare) > IPAddressToLongBackwards(CompareAgainst);
        }

        public static bool IsLess(IPAddress ToCompare, IPAddress CompareAgainst)
        {
            return IPAddressToLongBackwards(ToCompare) < IPAddressToLongBackwards(CompareAgainst);
        }

        private static uint IPAddressToLongBackwards(IPAddress oIP)
        {
            byte[] byteIP = oIP.GetAddressBytes();

            var ip = (uint)byteIP[0] << 24;
            ip += (uint)byteIP[1] << 16;
            ip += (uint)byteIP[2] << 8;
            ip += (uint)byteIP[3];

            return ip;
        }
    }
}
