using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace Allanor.WaveManager.Communication.Services.OperationalService.DiscoveryServices.Local
{


    /// <summary>
    /// Classe de représentation d'UCP
    /// </summary>
    public class UcpDatagram
    {

        /// <summary>
        /// Argument MacAdresse
        /// </summary>
        public const UInt16 ARGUMENT_MAC_ADDRESS = 1;
        /// <summary>
        /// Argument  Device name 
        /// </summary>
        public const UInt16 ARGUMENT_DEVICE_NAME=2;
        /// <summary>
        /// Argument Device type name
        /// </summary>
        public const UInt16 ARGUMENT_DEVICE_TYPE_NAME=3;
        /// <summary>
        /// Dhcp
        /// </summary>
        public const UInt16 ARGUMENT_DHCP = 4;
        /// <summary>
        /// IP Adresse
        /// </summary>
        public const UInt16 ARGUMENT_IP_ADDRESS= 5;
        /// <summary>
        /// SubNetMask
        /// </summary>
        public const UInt16 ARGUMENT_SUBNET_MASK=6;
        /// <summary>
        /// GateWay
        /// </summary>
        public const UInt16 ARGUMENT_GATEWAY=7;
        /// <summary>
        /// FirstwareId
        /// </summary>
        public const UInt16 ARGUMENT_FIRMWARE_ID=8;
        /// <summary>
        /// ProductCode
        /// </summary>
        public const UInt16 ARGUMENT_PRODUCT_CODE=9;
        /// <summary>
        /// StandardNdm
        /// </summary>
        public const UInt16 ARGUMENT_STANDARD_NDM=10;
        /// <summary>
        /// ErrorCode
        /// </summary>
        public const UInt16 ARGUMENT_ERROR_CODE = 11;
        /// <summary>
        /// HashCode
        /// </summary>
        public const UInt16 ARGUMENT_HASH_CODE = 12;
        /// <summary>
        /// Username
        /// </summary>
        public const UInt16 ARGUMENT_USERNAME = 13;
        /// <summary>
        /// Password
        /// </summary>
        public const UInt16 ARGUMENT_PASSWORD = 14;
        /// <summary>
        /// Iden parameter
        /// </summary>
        public const UInt16 ARGUMENT_IDEN_PRODUCT = 15;

        /// <summary>
        /// Password length
        /// </summary>
        public const UInt16 PASSWORD_LENGTH = 16;

        /// <summary>
        /// Role - CAT 
        /// </summary>
        public const UInt16 ARGUMENT_ROLE = 17;
        /// <summary>
        /// Fleet - CAT
        /// </summary>
        public const UInt16 ARGUMENT_FLEET = 18;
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
        /// méthode pour identifier le device
        /// </summary>
        public const UInt16 UCP_METHOD_IDENT_PRODUCT = 10;
        /// <summary>
        /// méthode pour setIpV6
        /// </summary>
        public const UInt16 UCP_METHOD_SET_IPV6 = 19;

        

        /// <summary>
        /// Interface class number written as four big-endian bytes by getBytes; 65537 is
        /// 0x00010001, so the bytes on the wire are 00 01 00 01.
        /// </summary>
        public const UInt32 UAP_CLASS = 65537;

        /// <summary>
        /// tableau des bytes de l'entête
        /// </summary>
        private byte[] Header;
        /// <summary>
        /// tableau des bytes des arguments
        /// </summary>
        private byte[] Argument;
        /// <summary>
        /// tableau des bytes de l'entête de l'ident
        /// </summary>
        private byte[] Iden_arg;
        /// <summary>
        /// Parameter [location]
        /// </summary>
        private byte[] Loc_arg;

        /// <summary>
        /// Used as the username length by setArgument and setArgument_CAT; nothing shown assigns
        /// it, so it keeps its default of 0 and the password slot offsets below are computed with
        /// it.
        /// </summary>
        private int UserNameLength;
        /// <summary>
        /// Username
        /// </summary>
        private byte[] Username;
        /// <summary>
        /// set if username is used
        /// </summary>
        private bool UsernameUsed;
        /// <summary>
        /// Password
        /// </summary>
        private byte[] Password;
        /// <summary>
        /// set if password is used
        /// </summary>
        private bool PasswordUsed;
        /// <summary>
        /// Collection d'arguments
        /// </summary>
        public List<UdapTlv> Arguments { get; set; } = new List<UdapTlv>() ;

        

        /// <summary>
        /// 1 ou 0 ,1 : requete 0 : reponse
        /// </summary>
        public byte Flags { get; set; }
        
        /// <summary>
        /// interface class number
        /// </summary>
        public UInt32 InterfaceClassNumber { get; set; }
        
        /// <summary>
        /// methode number
        /// </summary>
        public UInt16 MethodeNumber { get; set; }

        /// <summary>
        /// mise enforme des arguments
        /// </summary>
        /// <param name="Buf"></param>
        public void SetBytes(byte[] Buf)
        {
            

            // Parse layout: 1 flag byte, a 4-byte big-endian interface class, a 2-byte big-endian
            // method number, then code/length/data arguments until the buffer ends. The buffer
            // must hold at least 7 bytes, or an IndexOutOfRangeException is thrown here, outside
            // the try block.
            int pos = 0;

            Flags = Buf[pos];
            pos++;

           
            // Copies the class bytes so they can be reversed on little-endian hosts without
            // touching Buf.
            var fieldBytes = new byte[4];
            for (int i = 0; i <= 3; i++)
            {
                fieldBytes[i] = Buf[pos + i];
            }

            // The wire order is big-endian and BitConverter uses host order, so the bytes are
            // reversed first. Example: 00 01 00 01 reads as 65537.
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(fieldBytes);
            }


            InterfaceClassNumber = BitConverter.ToUInt32(fieldBytes, 0);

            pos = pos + 4;

            fieldBytes = new byte[2];
            for (int i = 0; i <= fieldBytes.Length - 1; i++)
            {
                fieldBytes[i] = Buf[pos + i];
            }

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(fieldBytes);
            }

            MethodeNumber=BitConverter.ToUInt16(fieldBytes,0);
            pos = pos + 2;

            // Bytes left after the fixed 7-byte header; with exactly 7 bytes the loop never runs
            // and Arguments stays empty.
            int EstCompter = Buf.Length - pos;

            try
            {
                // Arguments are appended to the existing list and never cleared, so parsing twice
                // into the same instance gives duplicates. The getters then return the last match.
                while (EstCompter > 0)
                {
                    // A code byte of 0 ends the argument list, so trailing zero padding is not
                    // read as arguments.
                    if (Buf[pos] <= 0)
                    {
                        break;
                    }
                    // A code byte with no length byte after it is dropped rather than read past
                    // the end.
                    if (pos + 1 >= Buf.Length)
                    {
                        break;
                    }
                   

                    var udt = new UdapTlv();
                    udt.Code = Buf[pos];
                    pos = pos + 1;
                    udt.Longueur = Buf[pos];
                    pos = pos + 1;
                    // A length that runs past the buffer stops parsing and drops that argument;
                    // the arguments before it are kept.
                    if (pos + (int)udt.Longueur > Buf.Length)
                    {
                        break;
                    }
                    // Longueur is a single byte, so one argument carries at most 255 data bytes. A
                    // length of 0 gives an empty Data array.
                    udt.Data = new byte[udt.Longueur];
                    for (int i = 0; i < (int)udt.Longueur; i++)
                    {
                        udt.Data[i] = Buf[pos + i];
                    }

                    pos = pos + udt.Longueur;
                    Arguments.Add(udt);
                    EstCompter = Buf.Length - pos;
                }
            }
            catch(Exception ex)
            {

            }
        }



        /// <summary>
        /// mettre les arguments à 1
        /// </summary>
        /// <param name="RequestDiscovery"></param>
        public void setFlag(bool RequestDiscovery)
        {
            
            // Per the Flags doc, 1 marks a request and 0 a response.
            if (RequestDiscovery)
            {
                 this.Flags = System.Convert.ToByte(1);
            }
            else
            {
                 this.Flags = System.Convert.ToByte(0);
            }
            

        }
        /// <summary>
        /// mise enforme des arguments
        /// </summary>
        /// <returns></returns>
        public byte[] getBytes()
        {
            byte[] buffer;
            // The fixed header is 7 bytes. The username and password blocks add 2 bytes for code
            // and length plus their data, but nothing writes those bytes here, so they go out as
            // zero padding.
            int nmbr = 7; // 1+4+2

            if (this.UsernameUsed)
            {
                nmbr += this.Username.Length + 2;
            }

            if (this.PasswordUsed)
            {
                nmbr += this.Password.Length + 2;
            }

            buffer = new byte[nmbr];

            int pos = 0;
            // Any non-zero Flags value is sent as 1, so only the values 0 and 1 reach the wire.
            if (this.Flags == 0)
            {
                buffer[pos]= 0;
            }
            else
            {
                buffer[pos] = 1;
            }

            pos++;

            byte[] fieldBytes;
            // Header fields are written big-endian, the mirror of SetBytes, so a datagram built
            // here can be read back by SetBytes.
            fieldBytes = BitConverter.GetBytes(this.InterfaceClassNumber);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(fieldBytes);
            }
            for (int i = 0; i <= fieldBytes.Length-1; i++)
            {
            	buffer[pos] = fieldBytes[i];
            	pos++;
            }


            fieldBytes = BitConverter.GetBytes(this.MethodeNumber);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(fieldBytes);
            }
            for (int i = 0; i <= fieldBytes.Length-1; i++)
            {
            	buffer[pos] = fieldBytes[i];
            	pos++;
            }

            return buffer;
        }



        /// <summary>
        /// mise en forme des arguments d'identification
        /// </summary>
        /// <returns></returns>
        public byte[] getBytes_ident()
        {
            // The header is followed by one 6-byte argument: code, length 4, and a 4-byte timeout
            // filled in by setIdent_arg. Header and Iden_arg must both be allocated before this
            // call.
            byte[] buffer = new byte[this.Header.Length + 6];

            int pos = 0;
            for (int i = 0; i <= this.Header.Length-1; i++)
            {
            	buffer[pos] = this.Header[i];
            	pos++;
            }

            for (int i = 0; i <= 5; i++)
            {
            	buffer[pos] = this.Iden_arg[i];
            	pos++;

            }

            return buffer;
        }


        /// <summary>
        /// mise en forme des arguments /credentials
        /// </summary>
        /// <returns></returns>
        public byte[] getBytes_CAT()
        {
            byte[] buffer;
            // The size is the header, 15 stored argument bytes, a username block of 2 bytes plus
            // its data (2 bytes when unused), an optional password block, and one spare byte at
            // the end.
            int nmbr = this.Header.Length;
          
            nmbr += 15;

            if (this.UsernameUsed)
            {
                nmbr += this.Username.Length + 2;
            }
            else
            {
                nmbr += 2;
            }

            if (this.PasswordUsed)
            {
                nmbr += this.Password.Length + 2;
            }


            //buffer contient les arguments
            buffer = new byte[nmbr + 1];


            int pos = 0;
            for (int i = 0; i <= this.Header.Length - 1; i++)
            {
                buffer[pos] = this.Header[i];
                pos++;
            }

            //on met les informations garder
            for (int i = 0; i <= 14; i++)
            {
                buffer[pos] = this.Argument[i];
                pos++;
            }




            //username

            if (this.UsernameUsed)
            {
                // The username block is always sent. When no username is set it goes out as code
                // 13 with length 0.
                buffer[pos] = 13;
                pos++;
                // Convert.ToByte throws OverflowException for names longer than 255 bytes, because
                // the length field is one byte.
                buffer[pos] = Convert.ToByte(this.Username.Length);
                pos++;
                for (int i = 0; i <= this.Username.Length - 1; i++)
                {
                    buffer[pos] = this.Username[i];
                    pos++;
                }
            }
            else
            {
                buffer[pos] = 13;
                pos++;
                buffer[pos] = 0;
                pos++;
            }



            // The password block is left out entirely when no password is set, unlike the username
            // block.
            if (this.PasswordUsed)
            {
                buffer[pos] = 14;
                pos++;
                buffer[pos] = Convert.ToByte(this.Password.Length);
                pos++;
                for (int i = 0; i <= this.Password.Length - 1; i++)
                {
                    buffer[pos] = this.Password[i];
                    pos++;
                }

            }



            return buffer;
        }


        /// <summary>
        /// mise en forme des arguments d'identification
        /// </summary>
        /// <returns></returns>
        public byte[] getBytes_loc_CAT()
        {
            // The size is the header plus a fixed 33-byte location field; Loc_arg must hold at
            // least 33 bytes.
            byte[] buffer = new byte[this.Header.Length + (33 - 1) + 1];

            int pos = 0;
            for (int i = 0; i <= this.Header.Length - 1; i++)
            {
                buffer[pos] = this.Header[i];
                pos++;
            }

            for (int i = 0; i <= 32; i++)
            {
                buffer[pos] = this.Loc_arg[i];
                pos++;

            }

            return buffer;
        }


        /// <summary>
        /// méthode pour récuperer les arguments en fonction du paramètre
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        private byte[] getArgument(int param)
        {
            // Walks Argument as code/length/data records and returns the data of the first record
            // whose code matches.
            int pos = 0;
            
            if(this.Argument == null)
            {
                return null;
            }
            if (this.Argument.Length==0)
            {
                return null;
            }
            


            while(pos<this.Argument.Length)
            {
                if (this.Argument[pos] == param)
                {
                    pos = pos + 1;
                    if (pos >= this.Argument.Length)
                    {
                        return null;
                    }
                    int longueur = this.Argument[pos];
                    pos = pos + 1;

                    if (this.Argument.Length < longueur + pos)
                    {
                        return null;
                    }
                    else
                    {
                        // The result is one byte longer than the data, so the last byte is always
                        // 0. Callers that check the length (getMacAddress needs 6 or more) see the
                        // longer size.
                        var nouv = new byte[longueur+1];

                        //copier 
                        for (int i = 0; i <= longueur - 1; i++)
                        {
                            nouv[i] = this.Argument[i+pos];

                        }
                        return nouv;
                    }

                    
                }
                else
                {
                    // Skips to the next record. A record that would end at or past the end of the
                    // buffer stops the search with null, so a match in the last record is only
                    // found if it is the first one checked.
                    if (pos + 1 < this.Argument.Length && pos + this.Argument[pos + 1] + 2 < this.Argument.Length)
                    {
                        pos =  pos + this.Argument[pos + 1] + 2;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
        

            return null;
        }



        /// <summary>
        /// récuperer le nom du device
        /// </summary>
        /// <returns></returns>
        public string getDeviceName()
        {
            // Returns the last device-name argument decoded as UTF-8, or "" if none was received.
            var str = "";

             if(this.Arguments!=null)
            {
                foreach (UdapTlv udp in this.Arguments)
                {
                    if (udp.Code == ARGUMENT_DEVICE_NAME)
                    {
                       //obtenir le nom du device

                        str=Encoding.UTF8.GetString(udp.Data);
                    }
                }
                
            }
            

            return str;
        }

        /// <summary>
        /// récuperer le nom du type du device
        /// </summary>
        /// <returns></returns>
        public string getDeviceTypeName()
        {
            var str = "";

             if(this.Arguments!=null)
            {
                foreach (UdapTlv udp in this.Arguments)
                {
                    if (udp.Code == ARGUMENT_DEVICE_TYPE_NAME)
                    {
                       //obtenir le nom du type du device
                    
                        str=Encoding.UTF8.GetString(udp.Data);
                    }
                }
                
            }
            

            return str;
        }


        /// <summary>
        /// récuperer l'adresse mac en string
        /// </summary>
        /// <returns></returns>
        public string getMacAddress()
        {
            byte[] mac;

            StringBuilder sb = new StringBuilder();

            // Reads the last MAC argument from the parsed Arguments list that SetBytes fills.
            mac = null;
            if (this.Arguments != null)
            {
                foreach (UdapTlv udp in this.Arguments)
                {
                    if (udp.Code == ARGUMENT_MAC_ADDRESS)
                    {
                        mac = udp.Data;
                    }
                }
            }
            if (mac == null || mac.Length < 6)
            {
                return "";
            }

            for (int i = 0; i <= 5; i++)
            {
                // Example: bytes 00 1A 2B 3C 4D 5E format as "00:1A:2B:3C:4D:5E".
                var addr = mac[i].ToString("X02");
                sb.Append(addr);

                if (i != 5)
                {
					sb.Append(":");
				}

			}

			return sb.ToString();
        }

        /// <summary>
        /// savoir si ip est dynamique
        /// </summary>
        /// <returns></returns>
        public bool IsDhcpEnabled()
        {
            bool IsDyn = false;
            if (this.Arguments != null)
            {
                foreach (UdapTlv udp in this.Arguments)
                {
                    if (udp.Code == ARGUMENT_DHCP)
                    {
                        // A DHCP argument counts as enabled only when its first data byte is
                        // non-zero; an empty one counts as disabled.
                        IsDyn = udp.Data != null && udp.Data.Length > 0 && udp.Data[0] != 0;
                    }
                }
            }
            return IsDyn;
        }


        /// <summary>
        /// recuperer l'ip Address
        /// </summary>
        /// <returns></returns>
        public IPAddress getIPAddress()
        {

            var ip = new IPAddress(new Byte[] { 0, 0, 0, 0 });

             if(this.Arguments!=null)
            {
                foreach (UdapTlv udp in this.Arguments)
                {
                    if (udp.Code == ARGUMENT_IP_ADDRESS)
                    {
                       //obtenir l`ip
                        ip = new IPAddress(udp.Data);
                    }
                }
                
            }
            
            
			return ip;
        }

        /// <summary>
        /// recuperer le sous reset
        /// </summary>
        /// <returns></returns>
        public String getSubnetMask()
        {
            string mask="";
            if(this.Arguments!=null)
            {
                foreach (UdapTlv udp in this.Arguments)
                {
                    if (udp.Code == ARGUMENT_SUBNET_MASK)
                    {
                       //obtenir le mask
                       mask=getIp(udp.Data);
                    }
                }
                
            }
			return mask;
        }

        /// <summary>
        /// récuperer le gateway
        /// </summary>
        /// <returns></returns>
        public String getGateway()
        {
            string gateway="";
            if(this.Arguments!=null)
            {
                foreach (UdapTlv udp in this.Arguments)
                {
                    if (udp.Code == ARGUMENT_GATEWAY)
                    {
                       //obtenir gateway
                       gateway=getIp(udp.Data);
                    }
                }
                
            }
			
			return gateway;
        }

        /// <summary>
        /// convertion en string d'une ip
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        private string getIp(byte[] buffer)
        {
            var str = "";

            if (buffer != null)
            {
                str = string.Join(".", buffer);
            }

            return str;


        }

         /// <summary>
         /// récuperer le firsmeware id
         /// </summary>
         /// <returns></returns>
        public String getFirmwareId()
        {
            var str = "";

             if(this.Arguments!=null)
            {
                foreach (UdapTlv udp in this.Arguments)
                {
                    if (udp.Code == ARGUMENT_FIRMWARE_ID)
                    {
                       //obtenir le firmware id
                    
                        str=Encoding.UTF8.GetString(udp.Data);
                    }
                }
                
            }
            

            return str;
        }


        /// <summary>
        /// récuperer le product code
        /// </summary>
        /// <returns></returns>
        public int getProductCode()
        {
            // -1 means no product code argument was received.
            Int32 code=-1;

             if(this.Arguments!=null)
            {
                foreach (UdapTlv udp in this.Arguments)
                {
                    if (udp.Code == ARGUMENT_PRODUCT_CODE)
                    {
                       //obtenir le product code
                        code=udp.Data.Aggregate(0, (acc, b) => (acc << 8) | b);
                    }
                }
                
            }
            
            
            return code;
        }


        /// <summary>
        /// récuperer le hashcode
        /// </summary>
        /// <returns></returns>
        public byte[] getHCode()
        {
            return getArgument(ARGUMENT_HASH_CODE);
        }



        /// <summary>
        /// savoir si le device est supporté
        /// </summary>
        /// <returns></returns>
        public bool IsSupported()
        {
            bool IsSup=false;

             if(this.Arguments!=null)
            {
                foreach (UdapTlv udp in this.Arguments)
                {
                    if (udp.Code == ARGUMENT_STANDARD_NDM)
                    {
                       //savoir si produit est supporté
                        IsSup=udp.Data != null && udp.Data.Length > 0 && udp.Data[0] != 0;
                    }
                }
                
            }
            
			return IsSup;
        }



        /// <summary>
        /// récuperer le code d'erreur
        /// </summary>
        /// <returns></returns>
        public int getErrorCode()
        {
            
            // Returns -1 when the error-code argument is missing; otherwise only its first byte is
            // used, so the range is 0 to 255.
            byte[] code=new byte[1];

            code=getArgument(ARGUMENT_ERROR_CODE);
            if (code == null)
            {
                return -1;
            }
            return Convert.ToInt32(code[0]);
        }


        /// <summary>
        /// mettre offre dhcp à enable
        /// </summary>
        /// <param name="bDhcp"></param>
        public void setDhcpEnable(bool bDhcp)
        {
            byte[] arg=new byte[1];
            if(bDhcp)
            {
             	arg[0]= 1;
            }
            else
            {
             	arg[0]= 0;
            }
            setArgument(ARGUMENT_DHCP, arg);
        }


        /// <summary>
        /// mise en forme des arguments pour l'iden
        /// </summary>
        /// <param name="timeout"></param>
        public void setIdent_arg(int timeout)
        {
            // The timeout is packed big-endian. Example: 3000 (0x0BB8) gives 00 00 0B B8.
            byte[] timebyte = new byte[4];
            timebyte[3] = Convert.ToByte((timeout & 0xff));
            timebyte[2] = Convert.ToByte((timeout & 0xff00) >> 8);
            timebyte[1] = Convert.ToByte((timeout & 0xff0000) >> 16);
            timebyte[0] = Convert.ToByte((timeout & 0xff000000) >> 24);


            // Fills the 6-byte ident record that getBytes_ident sends: code 15, length 4, then the
            // timeout. Iden_arg must be allocated with at least 6 bytes.
            this.Iden_arg[0] = (byte)ARGUMENT_IDEN_PRODUCT;
            this.Iden_arg[1] = 4;

            for (int i = 0; i <= 3; i++)
            {
            	this.Iden_arg[i+2] = timebyte[i];
            }

        }


        /// <summary>
        /// mise en forme de l argument
        /// </summary>
        /// <param name="param"></param>
        /// <param name="arg"></param>
        private void setArgument(int param, byte[] arg)
        {
            // Writes raw bytes at fixed offsets in Argument: IP at 0, mask at 4, gateway at 8,
            // DHCP at 12. Codes not listed here write at offset 0 and overwrite the IP bytes.
            int position=0;
            switch(param)
            {
                case ARGUMENT_IP_ADDRESS:
                    position = 0;
                    break;

                case ARGUMENT_SUBNET_MASK:
                    position = 4;
                    break;
                case ARGUMENT_GATEWAY:
                    position = 8;
                    break;
                case ARGUMENT_DHCP:
                    position = 12;
                    break;
                case ARGUMENT_USERNAME:
                    Argument[13] = (byte)UcpDatagram.ARGUMENT_USERNAME;
                    Argument[14] = Convert.ToByte(this.UserNameLength);
                    position = Convert.ToInt32(15);
                    break;
                case ARGUMENT_PASSWORD:
                    // The password header follows the username data; the length byte is always 16,
                    // whatever the length of arg.
                    Argument[15 + this.UserNameLength] = (byte)UcpDatagram.ARGUMENT_PASSWORD;
                    Argument[16 + this.UserNameLength] = (byte)UcpDatagram.PASSWORD_LENGTH;
                    position = 17 + this.UserNameLength;
                    break;

            }


            for (int i = 0; i <= arg.Length-1; i++)
            {
            	Argument[position + i] = arg[i];
            }

        }


        /// <summary>
        /// mise en forme de l arguement loc
        /// </summary>
        /// <param name="location"></param>
        public void setLoc_arg(String location)
        {
            var ecode=Encoding.UTF8;

            // Argument bytes are written as UTF-8. Any bytes past the string in Loc_arg keep their
            // old values, and a string longer than the buffer throws IndexOutOfRangeException.
            byte[] locarg=new byte[ecode.GetBytes(location).Length];

            locarg=ecode.GetBytes(location);
            for (int i = 0; i <= (locarg.Length-1); i++)
            {
            	this.Loc_arg[i]= locarg[i];
            }



        }

        /// <summary>
        /// Role - CAT : param 0x11, length 01
        /// request : value 0x01 => event list , 0x00 => competitor list
        /// </summary>
        /// <param name="role"></param>
        public void setRole_CAT(int role)
        {
            // A role other than 0 or 1 leaves the byte at its default, so it is sent as 0.
            byte[] arg = new byte[1];
            if (role == 1)
            {
                arg[0] = 1;
            }
            else
            {
                if (role == 0)
                {
                    arg[0] = 0;
                }
            }
            setArgument_CAT(UcpDatagram.ARGUMENT_ROLE, arg);
        }

        /// <summary>
        /// Filter - CAT : param 0x12, length 01
        /// request : value 0x00 => All , 0x01 => Athelete
        /// response : 0x2 : rider
        /// </summary>
        /// <param name="fleet"></param>
        public void setFleet_CAT(int fleet)
        {
            // A fleet other than 0 or 1 is sent as 0.
            byte[] arg = new byte[1];
            if (fleet == 0)
            {
                arg[0] = 0;

            }
            else
			{
				if (fleet == 1)
				{
					arg[0] = 1;
				}
            }
            setArgument_CAT(UcpDatagram.ARGUMENT_FLEET, arg);
        }

        /// <summary>
        /// méthode pour définir le parameter Ip Address
        /// </summary>
        /// <param name="ipAddress"></param>
        public void setIPAddress(String ipAddress)
        {
            string[] ip_arg;
            byte[] arg;
            var str_sep = ".";
            // Each dotted part must parse as a byte (0 to 255), or Convert throws. The number of
            // parts is not checked, so more than four parts also writes past the IP slot.
            ip_arg = ipAddress.Split(str_sep.ToCharArray());

            arg = new byte[(ip_arg.Length - 1) + 1];
            for (int i = 0; i <= ip_arg.Length - 1; i++)
            {
                arg[i] = Convert.ToByte(ip_arg[i]);
            }
           setArgument(ARGUMENT_IP_ADDRESS, arg);
        }

        /// <summary>
        /// méthode pour définir le parameter Subnet Mask
        /// </summary>
        /// <param name="subnetMask"></param>
        public void setSubnetMask(String subnetMask)
        {
            setArgument(ARGUMENT_SUBNET_MASK, ipToByteArray(subnetMask));
        }

        /// <summary>
        /// méthode pour définir le parameter Gateway
        /// </summary>
        /// <param name="gateway"></param>
        public void setGateway(String gateway)
        {
             setArgument(ARGUMENT_GATEWAY, ipToByteArray(gateway));
        }

        /// <summary>
        /// specifier username + length
        /// </summary>
        /// <param name="uname"></param>
        public void setUsername(byte[] uname)
        {
            this.Username = uname;
            this.UsernameUsed = true;
        }

        /// <summary>
        /// specifier password + length
        /// </summary>
        /// <param name="pwd"></param>
        public void setPassword(byte[] pwd)
        {
            this.Password = pwd;
            this.PasswordUsed = true;
        }
        
        /// <summary>
        /// convertir une adresse ip en tableau de byte
        /// </summary>
        /// <param name="ipAddr"></param>
        /// <returns></returns>
        private byte[] ipToByteArray(String ipAddr)
        {
            // IPAddress.Parse throws FormatException on bad input. An IPv6 string gives 16 bytes,
            // which overruns the 4-byte slot.
            return IPAddress.Parse(ipAddr).GetAddressBytes();
        }
        
        /// <summary>
        /// mise en forme de l'argument ident
        /// </summary>
        /// <param name="param"></param>
        /// <param name="arg"></param>
        private void setArgument_CAT(int param, byte[] arg)
        {
            // The CAT layout puts role at 13 and fleet at 14, with the username and password
            // records moved 2 bytes later than in setArgument.
            int position = 0;
            switch (param)
            {
                case ARGUMENT_ROLE:
                    position = 13;
                    break;

                case ARGUMENT_FLEET:
                    position = 14;
                    break;

                case ARGUMENT_USERNAME:
                    Argument[15] = (byte)UcpDatagram.ARGUMENT_USERNAME;
                    Argument[16] = Convert.ToByte(this.UserNameLength);
                    position = Convert.ToInt32(17);
                    break;

                case ARGUMENT_PASSWORD:
                    Argument[17 + this.UserNameLength] = (byte)UcpDatagram.ARGUMENT_PASSWORD;
                    Argument[18 + this.UserNameLength] = (byte)UcpDatagram.PASSWORD_LENGTH;
                    position = 19 + this.UserNameLength;
                    break;

            }


            for (int i = 0; i <= arg.Length - 1; i++)
            {
                Argument[position + i] = arg[i];
            }
        }
    }
}
