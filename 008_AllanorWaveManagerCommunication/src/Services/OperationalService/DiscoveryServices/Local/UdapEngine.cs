using System;
using System.Text;
using System.Net;
using System.Net.NetworkInformation;
using Microsoft.Extensions.Logging;

namespace Allanor.WaveManager.Communication.Services.OperationalService.DiscoveryServices.Local
{
    public class UdapEngine
    {
        /// <summary>
        /// Port première
        /// </summary>
        public const UInt16 UDAP_DEFAULT_PORT = 17784;

        public const UInt16 UDAP_TYPE_HOMEPLUG = 0x887B;
        public const UInt16 UDAP_TYPE_UCP = 0xC001;

        /// <summary>
        /// Differs from UcpDatagram.UAP_CLASS (65537); this one is not used in the shown code.
        /// </summary>
        public const uint UAP_CLASS = 17;

        /// <summary>
        /// méthode pour rechercher le device
        /// </summary>
        public const UInt16 UCP_METHOD_DISCOVER = 1;
        /// <summary>
        /// méthode pour récuperer ip
        /// </summary>
        public const UInt16 UCP_METHOD_GET_IP = 2;
        /// <summary>
        /// méthode pour setIp
        /// </summary>
        public const UInt16 UCP_METHOD_SET_IP = 3;
        /// <summary>
        /// méthode pour setIpV6
        /// </summary>
        public const UInt16 UCP_METHOD_SET_IPV6 = 19;
        /// <summary>
        /// méthode pour identifier le device
        /// </summary>
        public const UInt16 UCP_METHOD_IDEN_PRODUCT = 10;

        public const UInt16 UCP_METHOD_SET_CAT = 0x0B;

        public const UInt16 UCP_METHOD_SET_CAT_LOC = 0x0C;

        /// <summary>
        /// Port d'écoute
        /// </summary>
        public const UInt16 ListenPort = 11000;

        private ILogger _logger;


        /// <summary>
        /// instance d'UCP
        /// </summary>
        public UcpDatagram UcpDatagram { get; set; }

        /// <summary>
        /// instance d'UDAP
        /// </summary>
        public UdapDatagram UdapDatagram { get; set; }

        public UdapEngine(ILogger logger)
        {
            _logger = logger;
            this.UdapDatagram = new UdapDatagram();
            this.UcpDatagram = new UcpDatagram();
            //on doit creer des instances d'UCP et d'UDAP
        }
        /// <summary>
        /// obtenir UDAP et UCP en bytes
        /// </summary>
        /// <returns></returns>
        public byte[] getBytes()
        {
            byte[] udapByte;
            byte[] ucpByte;
            byte[] buffer;
            

            udapByte = this.UdapDatagram.GetBytes();
            // The method number decides the body layout. The two CAT methods need Header and their
            // argument arrays set up first.
            switch(this.UcpDatagram.MethodeNumber)
            {

                case UCP_METHOD_SET_CAT:
				    ucpByte = this.UcpDatagram.getBytes_CAT();
                    break;

                case UCP_METHOD_SET_CAT_LOC:
                    ucpByte = this.UcpDatagram.getBytes_loc_CAT();
                    break;
                default:
				    ucpByte = this.UcpDatagram.getBytes();
				    break;
            }
            
            
            int taille_udp = udapByte.Length;
            int taille_ucp = ucpByte.Length;

            // The output is the UDAP header followed by the UCP bytes, with no length field
            // between them.
            buffer = new byte[taille_udp + taille_ucp - 1 + 1];

            for (int i = 0; i <= taille_udp - 1; i++)
            {
			    buffer[i] = udapByte[i];
            }

            for (int i = 0; i <= taille_ucp - 1; i++)
            {
            	buffer[taille_udp + i] = ucpByte[i];
            }

			return buffer;
        }


        /// <summary>
        /// mettre à jour Udap et Ucp à partir d'un buffer
        /// </summary>
        /// <param name="Buffer"></param>
        public void setBytes(byte[] Buffer)
        {
		    // The first 20 bytes are the UDAP header and the rest is handed to the UCP parser.
		    byte[] udapbyte = new byte[20];
		    byte[] ucpByte;


		    try
		    {
			    if (Buffer.Length < udapbyte.Length)
			    {
				    throw new ArgumentException("datagram too short (" + Buffer.Length + " bytes)");
			    }
			    ucpByte = new byte[Buffer.Length - udapbyte.Length];
			    Array.Copy(Buffer,0,udapbyte,0,udapbyte.Length);
			    Array.Copy(Buffer,udapbyte.Length,ucpByte,0,ucpByte.Length);

			    this.UdapDatagram.SetBytes(udapbyte);
			    this.UcpDatagram.SetBytes(ucpByte);
            }
            catch (Exception ex)
            {
			    // Errors are logged and swallowed, so a failed parse leaves both datagrams partly
			    // updated.
			    _logger.LogError("Udap error : " + ex.Message);

		    }


        }

        /// <summary>
        /// obtenir methode number
        /// </summary>
        /// <returns></returns>
        public Int32 getMethod()
        {
            return this.UcpDatagram.MethodeNumber;
        }


        /// <summary>
        /// obtenir premier address en string
        /// </summary>
        /// <returns></returns>
        public String getFirstIPAddress()
        {
            // Returns the first DNS entry for the host, which may be IPv6 or loopback. It throws
            // if the list is empty.
            return Dns.GetHostEntry(Dns.GetHostName()).AddressList[0].ToString();
        }


        /// <summary>
        /// obtenir tous les addresses disponibles
        /// </summary>
        /// <returns></returns>
        public String[] getIPAddress()
        {
            String[] str;
		    int pos=0;
            var hostName=Dns.GetHostName();

		    // The array has one more slot than there are addresses, so the last entry is always
		    // null. DNS is queried twice, and the two lists may differ.
		    str=new String[Dns.GetHostEntry(hostName).AddressList.Length+1];

		    //on recherche la list des addresses
            foreach(IPAddress address in Dns.GetHostEntry(hostName).AddressList)
            {
                str[pos]=address.ToString();
                pos++;
            }

		    //on retourne notre tableau

		    return str;
	    }


    }
}
