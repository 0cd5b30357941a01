/*
 * Combines a UdapDatagram header with a UcpDatagram payload to build outgoing datagrams and to
 * split incoming ones. Callers fill both datagram objects before calling getBytes, or call
 * setBytes and then read them, for example through getMethod. The engine also lists the host's MAC
 * and IP addresses through the network-interface and DNS APIs.
 */
using Allanor.WaveManager.Server.Services.Jobs.Tools.Udap;
using Microsoft.Extensions.Logging;
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Text;

namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Udap
{
    public class UdapEngine
    {
        public const ushort UDAP_DEFAULT_PORT = 17784;
        public const ushort UDAP_TYPE_HOMEPLUG = 0x887B;
        public const ushort UDAP_TYPE_UCP = 0xc001;
        public const uint UAP_CLASS = 0x0011;
        public const ushort UCP_METHOD_DISCOVER = 0x0001;
        public const ushort UCP_METHOD_GET_IP = 0x0002;
        public const ushort UCP_METHOD_SET_IP = 0x0003;
        public const ushort UCP_METHOD_IDEN_PRODUCT = 0x000A; // Identify product
        public const ushort UCP_METHOD_SET_CAT = 0x000B;
        public const ushort UCP_METHOD_SET_CAT_LOC = 0x000C;

        public const ushort ListenPort = 11000;

        /// <summary>
        /// Both objects are created once in the constructor and updated in place by setBytes, so
        /// values persist between calls.
        /// </summary>
        public UcpDatagram UcpDatagram { get; set; }
        public UdapDatagram UdapDatagram { get; set; }

        private ILogger _logger;

        public UdapEngine(ILogger logger)
        {
            _logger = logger;

            UdapDatagram = new UdapDatagram();
            UcpDatagram = new UcpDatagram();
        }

        /// <summary>
        /// Returns the 20-byte UDAP header followed by the UCP payload. The payload serialiser
        /// depends on MethodeNumber: SET_CAT and SET_CAT_LOC have their own, and every other method
        /// uses the default getBytes.
        /// </summary>
        public byte[] getBytes()
        {
            byte[] buffer;
            byte[] buffer2;
            byte[] tabByte = this.UdapDatagram.GetBytes();

            switch (this.UcpDatagram.MethodeNumber)
            {
                case UCP_METHOD_SET_CAT:
                    buffer2 = this.UcpDatagram.getBytes_CAT();
                    break;
                case UCP_METHOD_SET_CAT_LOC:
                    buffer2 = this.UcpDatagram.getBytes_loc_CAT();
                    break;
                default:
                    buffer2 = this.UcpDatagram.getBytes();
                    break;
            }

            int Buffer1size = tabByte.Length;
            int Buffer2size = buffer2.Length;

            // Length is the sum of the two parts, e.g. a 20-byte header plus a 12-byte payload
            // gives 32.
            buffer = new Byte[Buffer1size + Buffer2size - 1 + 1];

            for (int i = 0; i <= (Buffer1size - 1); i++)
            {
                buffer[i] = tabByte[i];
            }

            for (int i = 0; i <= (Buffer2size - 1); i++)
            {
                buffer[Buffer1size + i] = buffer2[i];
            }
            return buffer;
        }

        public void setBytes(byte[] Buffer)
        {
            byte[] bufferUdap = new Byte[20];
            // Input that is null or shorter than the 20-byte header is logged and ignored, leaving
            // both datagrams unchanged.
            if (Buffer == null || Buffer.Length < bufferUdap.Length)
            {
                _logger.LogError("Udap error : datagram too short");
                return;
            }
            // Everything after byte 20 is the UCP payload; exactly 20 bytes gives an empty payload
            // array.
            byte[] bufferUcp = new Byte[(Buffer.Length - 20)];

            // Parse exceptions are logged, not rethrown. The UDAP header is parsed first, so it
            // may already be updated when the UCP parse fails.
            try
            {
                Array.Copy(Buffer, 0, bufferUdap, 0, bufferUdap.Length);
                Array.Copy(Buffer, bufferUdap.Length, bufferUcp, 0, bufferUcp.Length);
                UdapDatagram.SetBytes(bufferUdap);
                UcpDatagram.SetBytes(bufferUcp);
            }
            catch (Exception ex)
            {
                _logger.LogError("Udap error : " + ex.Message);
            }
        }

        public int getMethod()
        {
            return this.UcpDatagram.MethodeNumber;
        }

        /// <summary>
        /// Takes the first interface in the order the OS returns them. PhysicalAddress.ToString
        /// gives hex digits with no separators, unlike the colon form used by UdapDatagram.
        /// </summary>
        public string getFirstMACAddress()
        {
            NetworkInterface[] nelist = NetworkInterface.GetAllNetworkInterfaces();
            return nelist[0].GetPhysicalAddress().ToString();
        }

        /// <summary>
        /// Fills one entry per network interface, in enumeration order.
        /// </summary>
        public string[] getAllMACAddress()
        {
            string[] tabAdresses;
            int i = 0;
            NetworkInterface[] nelist = NetworkInterface.GetAllNetworkInterfaces();
            tabAdresses = new String[nelist.Length + 1];
            foreach (NetworkInterface ni in nelist)
            {
                tabAdresses[i] = ni.GetPhysicalAddress().ToString();
                i += 1;
            }
            return tabAdresses;
        }

        /// <summary>
        /// Resolves the host's own name through DNS and returns the first address, which may be
        /// IPv4 or IPv6.
        /// </summary>
        public string getFirstIPAddress()
        {
            string IpAddress;
            string hostname;
            hostname = Dns.GetHostName();
            IpAddress = Dns.GetHostEntry(hostname).AddressList[0].ToString();
            return IpAddress;
        }

        /// <summary>
        /// Returns every address from resolving the host name, in resolver order.
        /// </summary>
        public string[] getIPAddress()
        {
            string IpAddress;
            string hostname;
            string[] tabAdresses;
            int i = 0;
            hostname = Dns.GetHostName();
            tabAdresses = new String[Dns.GetHostEntry(hostname).AddressList.Length + 1];
            foreach (IPAddress IP in Dns.GetHostEntry(hostname).AddressList)
            {
                tabAdresses[i] = IP.ToString();
                i += 1;
            }
            return tabAdresses;
        }
    }
}
