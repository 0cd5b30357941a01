using Allanor.WaveManager.Shared.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;

namespace Allanor.WaveManager.Server.Jobs.Tools
{
    public static class NetworkTools
    {
        /// <summary>
        /// Return a TCP port who is not used.
        /// </summary>
        /// <param name="startingPort">Port to start search.</param>
        /// <returns></returns>
        public static int GetFreePort(int startingPort)
        {
            // The lock and AssignedPorts keep two callers from getting the same port before either
            // starts listening. Release a port with UnassignPort.
            lock (FreePortLock)
            {
                // Scans 999 ports, from startingPort to startingPort+998; e.g. 5000 checks 5000 to
                // 5998. Returns 0 when none is free, and 0 is then recorded as assigned.
                int start = startingPort;
                int end = startingPort + 999;

                IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();

                // Only active TCP listeners count as used. UDP ports and outgoing connections are
                // not checked.
                IPEndPoint[] tcpListeners = properties.GetActiveTcpListeners();
                List<int> usedPorts = tcpListeners.Select(p => p.Port).ToList<int>();

                int unusedPort = 0;
                for (int i = start; i < end; i++)
                {
                    if (!usedPorts.Contains(i) && !AssignedPorts.Contains(i))
                    {
                        unusedPort = i;
                        break;
                    }
                }

                AssignedPorts.Add(unusedPort);

                return unusedPort;
            }
        }

        public static void UnassignPort(int unusedPort)
        {
            lock (FreePortLock)
            {
                AssignedPorts.Remove(unusedPort);
            }
        }

        public static List<int> AssignedPorts = new List<int>();

        private static object FreePortLock = new object();


        /// <summary>
        /// Convert an Array of byte to an hex string
        /// </summary>
        /// <param name="ByteArray">byte Array</param>
        /// <returns></returns>
        public static string ByteArrayToHex(ref byte[] ByteArray)
        {
            // Writes two uppercase hex digits per byte with no separator: {0x0A, 0xFF} gives
            // "0AFF", and an empty array gives "".
            int iStartindex;
            int iEndindex;
            int i;
            int iLen;
            int j;
            string strTemp;

            iStartindex = ByteArray.GetLowerBound(0);
            iEndindex = ByteArray.GetUpperBound(0);
            iLen = (iEndindex - iStartindex + 1) * 2;
            strTemp = new string(' ', iLen);

            j = 1;
            for (i = iStartindex; i <= iEndindex; i++)
            {
                string strHex;
                strHex = ByteArray[i].ToString("X");
                if (strHex.Length == 1)
                {
                    strHex = "0" + strHex;
                }
                if (i != iEndindex)
                {
                    Mid(ref strTemp, j, 2, strHex);
                    j = j + 2;
                }
                else
                {
                    Mid(ref strTemp, j, 2, strHex);
                }
            }
            return strTemp;
        }

        /// <summary>
        /// index is 1-based, and at most nbchar characters of newString are copied.
        /// </summary>
        private static void Mid(ref string input, int index, int nbchar, string newString)
        {
            char[] tmp = input.ToCharArray();
            char[] chars = newString.ToCharArray();

            for (int i = 0; i < Math.Min(nbchar, chars.Length); i++)
            {
                tmp[index - 1 + i] = chars[i];
            }

            input = new string(tmp);
        }

        /// <summary>
        /// Calculate next IP address by adding <paramref name="value"/> with <paramref name="baseAdr"/> ip
        /// address without network mask.
        /// </summary>
        /// <param name="baseAdr">IP address used to perform the calcul  </param>
        /// <param name="value">Value to add to <paramref name="baseAdr"/></param>
        /// <returns></returns>
        public static IPAddress GetNextIPAddress(IPAddress baseAdr, int value)
        {

            void swap(byte[] tab, int i, int j)
            {
                byte v = tab[i];
                tab[i] = tab[j];
                tab[j] = v;
            }

            byte[] bytes = baseAdr.GetAddressBytes();

            //swap 0 et 3
            swap(bytes, 0, 3);
            //swap 1 et 2
            swap(bytes, 1, 2);

            bytes = BitConverter.GetBytes(BitConverter.ToInt32(bytes, 0) + value);

            //swap 0 et 3
            swap(bytes, 0, 3);
            //swap 1 et 2
            swap(bytes, 1, 2);

            return new IPAddress(bytes);
        }


        /// <summary>
        /// Calculate channel number by the center frequency program by admin
        /// </summary>
        /// <param name="centerFrequency"></param>
        /// <returns>-1 if the frequency not found</returns>
        public static int CalculateChannelByFreq(int centerFrequency)
        {
            // -1 stays for 2500 to 5000 MHz. At 2.4 GHz, (2437-2412)/5+1 = 6, and 2484 is off the
            // 5 MHz grid, hence the fixed channel 14. At 5 GHz, (5500-5180)/5+36 = 100. Integer
            // division truncates off-grid values.
            int result = -1;

            if (centerFrequency < 2500)
            {
                if (centerFrequency == 2484) //Special Values : we reserve  2484Mhz
                {
                    result = 14;
                }
                else
                {
                    result = (((centerFrequency - 2412) / 5) + 1);
                }
            }
            else
            if (centerFrequency > 5000)
            {
                result = ((centerFrequency - 5180) / 5 + 36);
            }

            return result;
        }


        /// <summary>
        /// Method to determine the mesh status
        /// </summary>
        /// <param name="rawValue"></param>
        /// <param name="j"></param>
        public static EMeshStatus GetMeshStatus(string[,] rawValue, int j)
        {
            // Rows 8, 9, 11 and 12 of column j are tested in that order and the first equal to 1
            // wins, so Bad outranks the others; row 10 is never read. A null cell counts as 0, and
            // non-numeric text throws FormatException.
            if (Convert.ToInt32(rawValue[8, j]) == 1)
            {
                return EMeshStatus.Bad;
            } 
            else if (Convert.ToInt32(rawValue[9, j]) == 1)
            {
                return EMeshStatus.Weak;
            }
            else if (Convert.ToInt32(rawValue[11, j]) == 1)
            {
                return EMeshStatus.Excellent;
            }
            else if (Convert.ToInt32(rawValue[12, j]) == 1)
            {
                return EMeshStatus.Good;
            }

            return EMeshStatus.Unknown;
        }
    }
}
