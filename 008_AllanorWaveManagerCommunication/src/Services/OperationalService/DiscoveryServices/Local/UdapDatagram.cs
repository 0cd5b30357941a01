/*
 * Builds and parses the 20-byte UDAP header: an 8-byte destination address, an 8-byte source
 * address, then a sequence number and a type, each two bytes big-endian. The setters fill the
 * private Buffer struct, GetBytes writes it out in that order, and SetBytes reads it back and
 * decodes each address into the public string properties according to its encoding code.
 * Destination addresses hold a broadcast flag in byte 0 and the code in byte 1. Source addresses
 * hold the code as a two-byte big-endian value, so the two sides are written and read differently.
 * The address getters read Buffer directly, so they show whichever setter or SetBytes call ran
 * last.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;

namespace Allanor.WaveManager.Communication.Services.OperationalService.DiscoveryServices.Local
{
    public class UdapDatagram
    {
        public const ushort UDAP_DEFAULT_PORT = 17784;
        public const ushort UDAP_TYPE_HOMEPLUG = 0x887B;
        public const ushort UDAP_TYPE_UCP = 0xC001;

        /// <summary>
        /// structure d'UDAP
        /// </summary>
        private struct UdapStruct
        {
            /// <summary>
            /// adresse de destination
            /// </summary>
            public byte[] DestinationAdresse;
            /// <summary>
            /// adresse de la source
            /// </summary>
            public byte[] SourceAdresse;
            /// <summary>
            /// squence number
            /// </summary>
            public UInt16 SequenceNumber;
            /// <summary>
            /// type
            /// </summary>
            public UInt16 Type;

        }


        /// <summary>
        /// Encoding code stored with each address, which picks the payload layout after it: RAW is
        /// six plain bytes, Ethernet is a six-byte MAC, and UDP is an IPv4 address followed by a
        /// two-byte port.
        /// </summary>
        public enum AdrEncoding
        {
            RAW = 0x0000,
            Ethernet = 0x0001,
            UDP = 0x0002
        }



        /// <summary>
        /// structure d'udap
        /// </summary>
        private UdapStruct Buffer;


        /// <summary>
        /// set if is broadcast
        /// </summary>
        public bool BroadcastFlag {get;set;}
        /// <summary>
        /// Adresse de la source
        /// </summary>
        public String AdresseSource { get; set; }
        /// <summary>
        /// Adresse de la destination
        /// </summary>
        public String AdresseDestination{ get; set; }
        /// <summary>
        /// Adrese mac de la destination
        /// </summary>
        public String MACAdresseDestination { get; set; }
        /// <summary>
        /// Adresse mac de la source
        /// </summary>
        public String MACAdresseSource { get; set; }
        /// <summary>
        /// Type de la source
        /// </summary>
        public Int32 TypeSource {get;set;}
        /// <summary>
        /// Type de la destination
        /// </summary>
        public Int32 TypeDestination {get;set;}

        /// <summary>
        /// constructeur
        /// </summary>
        public UdapDatagram()
		{
            // Both address arrays start as eight zero bytes, so the setters and GetBytes can run
            // before any SetBytes, and the string properties start empty rather than null.
            BroadcastFlag = false;
            AdresseSource = "";
            AdresseDestination="";
            MACAdresseDestination="";
            MACAdresseSource="";
            this.Buffer.DestinationAdresse=new byte[8];
            this.Buffer.SourceAdresse = new byte[8];
        }

        /// <summary>
        /// méthode qui permet de mettre en forme 
        /// </summary>
        /// <param name="Buf"></param>
        public void SetBytes(byte[] Buf)
        {
            int pos = 0;

            var fieldBytes = new byte[2];


            // Fresh arrays replace the old ones, so no byte from an earlier datagram or setter
            // stays in Buffer.
            this.Buffer.DestinationAdresse = new byte[8];
            this.Buffer.SourceAdresse = new byte[8];

            // Buf needs at least 20 bytes (8 destination, 8 source, 2 sequence, 2 type); shorter
            // input makes Array.Copy or the indexing below throw.
            Array.Copy(Buf, 0, this.Buffer.DestinationAdresse, 0, this.Buffer.DestinationAdresse.Count());
            pos = this.Buffer.DestinationAdresse.Count();
            Array.Copy(Buf, pos, this.Buffer.SourceAdresse, 0, this.Buffer.SourceAdresse.Count());
            pos = pos + this.Buffer.SourceAdresse.Count();
            // The sequence number and type are read big-endian, matching how GetBytes writes them.
            this.Buffer.SequenceNumber = (UInt16)((Buf[pos] << 8) | Buf[pos + 1]);
            pos = pos + 2;
            this.Buffer.Type = (UInt16)((Buf[pos] << 8) | Buf[pos + 1]);

            // setDestinationAddress puts the broadcast flag in byte 0 and the encoding code in
            // byte 1, so only byte 1 is read as the destination encoding code.
            this.TypeDestination = this.Buffer.DestinationAdresse[1];
            // Codes other than 0, 1 and 2 match no case; like RAW, they leave the address strings
            // holding whatever values they had before this call.
            switch((AdrEncoding) this.TypeDestination)
            {
                case AdrEncoding.UDP:
                    this.AdresseDestination = this.getDestinationAddress();
		            break;
                case AdrEncoding.Ethernet:
		            this.MACAdresseDestination = this.getDestinationMacAddress();
		            break;
                case AdrEncoding.RAW:
		            break;


            }

            // The source encoding is read from bytes 0-1 as a big-endian value, as
            // setSourceAddress writes it; for example 00 02 gives 2, which is UDP.
            fieldBytes[0] = this.Buffer.SourceAdresse[0];
            fieldBytes[1] = this.Buffer.SourceAdresse[1];
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(fieldBytes);
            }
            this.TypeSource = BitConverter.ToUInt16(fieldBytes, 0);
            switch (( AdrEncoding) this.TypeSource)
            {
                case AdrEncoding.UDP:
			        this.AdresseSource = this.getSourceAddress();
			        break;
                case AdrEncoding.Ethernet:
			        this.MACAdresseSource = this.getSourceMacAddress();
			        break;
                case AdrEncoding.RAW:
                    break;
		    }
            

        }

        /// <summary>
        /// méthode qui permet de recuperer l'adresse de la destiantion
        /// </summary>
        /// <returns></returns>
        public string getDestinationAddress()
        {
		    // Bytes 2-5 hold the IPv4 address under the UDP encoding, and the port in bytes 6-7 is
		    // not read; under other encodings this still returns whatever four bytes sit there.
		    var address= new IPAddress(new byte[] 
		    {this.Buffer.DestinationAdresse[ 2 ],
		    this.Buffer.DestinationAdresse[ 3 ],
		    this.Buffer.DestinationAdresse[ 4 ],
		    this.Buffer.DestinationAdresse[ 5 ]});
		    return address.ToString();
	    }

        /// <summary>
        /// méthode qui permet de recuperer l'adresse de la source
        /// </summary>
        /// <returns></returns>
        public string getSourceAddress()
        {
		    // Same layout as the destination: bytes 2-5 of the source address, shown as a dotted
		    // IPv4 string.
		    var address= new IPAddress(new byte[] 
		    {this.Buffer.SourceAdresse[ 2 ],
		    this.Buffer.SourceAdresse[ 3 ],
		    this.Buffer.SourceAdresse[ 4 ],
		    this.Buffer.SourceAdresse[ 5 ]});
		    return address.ToString();
	    }

        /// <summary>
        /// méthode qui permet de recuperer l'adresse mac de la source 
        /// </summary>
        /// <returns></returns>
        public string getSourceMacAddress()
        {
		    StringBuilder sb = new StringBuilder();
            // Bytes 2-7 form the MAC, and each byte becomes two upper-case hex digits joined by
            // colons, so 0A 0B 0C 0D 0E 0F gives 0A:0B:0C:0D:0E:0F.
            for (int i = 2; i <= 7; i++)
            {
                    string addr = this.Buffer.SourceAdresse[i].ToString("X02");
                    sb.Append(addr);

                    if (i != 7)
                    {
				    sb.Append(":");
			    }

		    }
		    return sb.ToString();
	    }

        /// <summary>
        /// méthode qui permet de recuperer l'adresse mac de la destination
        /// </summary>
        /// <returns></returns>
        public string getDestinationMacAddress()
        {
            StringBuilder sb = new StringBuilder();

            // Same formatting as getSourceMacAddress, applied to bytes 2-7 of the destination.
            for (int i = 2; i <= 7; i++)
            {
                string addr = this.Buffer.DestinationAdresse[i].ToString("X02");
                sb.Append(addr);

                if (i != 7)
                {
                    sb.Append(":");
                }

            }
            return sb.ToString();
        }

        /// <summary>
        /// méthode qui permet de définir l'adresse de la destination
        /// </summary>
        /// <param name="Addresse"></param>
        public void setDestinationAddress(byte[] Addresse)
        {
            // Copies a prebuilt 8-byte address as is, flag and encoding code included; Addresse
            // needs at least 8 bytes, and any bytes after the eighth are ignored.
            for (int x = 0; x <= 7; x++)
            {
                this.Buffer.DestinationAdresse[x] = Addresse[x];
            }

        }

        /// <summary>
        /// méthode qui permet de metter en place l'adresse de la destination dans UDAP
        /// </summary>
        /// <param name="TypeAddr"></param>
        /// <param name="Adresse"></param>
        /// <param name="Port"></param>
        /// <param name="Broadcast"></param>
        public void setDestinationAddress(AdrEncoding TypeAddr,String Adresse,UInt16 Port,bool Broadcast)
        {
            byte[] tmp;
		    String[] buf;
            int pos = 0;
            this.BroadcastFlag =  Broadcast;
            if( this.BroadcastFlag )
            {
                // The broadcast flag takes byte 0 as 1 or 0.
                this.Buffer.DestinationAdresse[ pos ] = 0x0001;
            }
            else
            {
                this.Buffer.DestinationAdresse[ pos ] = 0x0000;
            }
		    pos++;
		    // The encoding code goes in byte 1, the byte that SetBytes reads back as
		    // TypeDestination.
		    this.Buffer.DestinationAdresse[ pos ] = Convert.ToByte(TypeAddr);
		    pos++;

            switch (TypeAddr)
            {
                case AdrEncoding.RAW:
                    tmp = new byte[6];
                    if (Adresse != "")
                    {
                        // RAW takes up to six dot-separated decimal parts, and each goes through
                        // Convert.ToByte, so every part must be 0-255.
                        buf = Adresse.Split( Convert.ToChar( "." ) );
                        for (int i = 0; i <= (buf.Count() - 1); i++)
                        {
                            tmp[i] = Convert.ToByte(buf[i]);
                        }
                    }
                    // An empty address leaves the six RAW bytes as 0.
                    for (int i = 0; i <= 5; i++)
                    {
                        this.Buffer.DestinationAdresse[pos + i] = tmp[i];
                    }
                    break;
                case AdrEncoding.Ethernet:
                    tmp = new byte[8];
                    var nums = "";
                    // Separators are stripped and the remaining hex digits are parsed as one
                    // Int64; for example 00:11:22:33:44:55 becomes 001122334455.
                    nums = Adresse.Replace(":", "");
                    nums = nums.Replace("-", "");
                    nums = nums.Replace(" ", "");

                    if (nums != "")
                    {
                        // Reversing the little-endian bytes gives big-endian order, so a 12-digit
                        // MAC fills the last six of the eight bytes: 00 00 00 11 22 33 44 55, from
                        // which tmp[2..7] is copied; an empty string leaves all eight bytes zero.
                        tmp = BitConverter.GetBytes(Int64.Parse(nums, NumberStyles.HexNumber, CultureInfo.CurrentCulture.NumberFormat));
                        if (BitConverter.IsLittleEndian)
                        {
                            Array.Reverse(tmp);
                        }
                    }

                    for (int i = 0; i <= 5; i++)
                    {
                        this.Buffer.DestinationAdresse[pos + i] = tmp[i + 2];
                    }

                    break;
                case AdrEncoding.UDP:
                    //ipv4 4 à 17

                    tmp = new byte[4];
                    if (Adresse != "")
                    {
                        buf = Adresse.Split(Convert.ToChar("."));
                        for (int i = 0; i <= (buf.Count() - 1); i++)
                        {
                            tmp[i] = Convert.ToByte(buf[i]);
                        }
                    }
                    for (int i = 0; i <= 3; i++)
                    {
                        // pos moves forward here so the port lands directly after the address, in
                        // bytes 6-7.
                        this.Buffer.DestinationAdresse[pos] = tmp[i];
                        pos++;
                    }

                    // The port is written big-endian; for example 17784 is 0x4578, which gives
                    // bytes 45 78.
                    tmp = BitConverter.GetBytes(Port);
                    if (BitConverter.IsLittleEndian)
                    {
                        Array.Reverse(tmp);
                    }
                    for (int i = 0; i <= tmp.Count() - 1; i++)
                    {
                        this.Buffer.DestinationAdresse[pos + i] = tmp[i];
                    }

                    break;

            }





        }



        /// <summary>
        /// méthode pour définir l'adresse source
        /// </summary>
        /// <param name="Addresse"></param>
        public void setSourceAddress(byte[] Addresse)
        {
            for (int x = 0; x <= 7; x++)
            {
                this.Buffer.SourceAdresse[x] = Addresse[x];
            }

        }

        /// <summary>
        /// méthode qui permet de metter en place l'adresse source dans UDAP
        /// </summary>
        /// <param name="TypeAddr"></param>
        /// <param name="Adresse"></param>
        /// <param name="Port"></param>
        public void setSourceAddress(AdrEncoding TypeAddr,String Adresse,UInt16 Port)
        {
            byte[] tmp;
            Int32 pos=0;

            // No broadcast flag is kept on the source side: the encoding code fills bytes 0-1 as a
            // big-endian ushort, so UDP gives 00 02.
            tmp=BitConverter.GetBytes(Convert.ToUInt16(TypeAddr));
            if(BitConverter.IsLittleEndian)
            {
                Array.Reverse(tmp);
            }



            for (int i = 0; i <= tmp.Count() - 1; i++)
            {
                this.Buffer.SourceAdresse[pos + i] = tmp[i];
            }
            pos = pos + tmp.Count();


            String[] buf;
		    switch(TypeAddr)
		    {
			case AdrEncoding.RAW:

                    // Unlike the destination setter, this has no empty-string branch, so Adresse
                    // must be dotted decimal here and each part goes through Convert.ToByte.
                    buf = Adresse.Split(Convert.ToChar("."));
                    tmp = new byte[6];
                    for (int i = 0; i <= (buf.Count() - 1); i++)
                    {
                        tmp[i] = Convert.ToByte(buf[i]);
                    }
                    for (int i = 0; i <= 5; i++)
                    {
                        this.Buffer.SourceAdresse[pos + i] = tmp[i];
                    }
                    break;

            case AdrEncoding.Ethernet:

                    //split addr and copie
                    buf = Adresse.Split(Convert.ToChar(":"));
                    tmp = new byte[6];
                    for (int i = 0; i <= (buf.Count() - 1); i++)
                    {
                        tmp[i] = Convert.ToByte(buf[i], 16);
                    }

                    for (int i = 0; i <= 5; i++)
                    {
                        this.Buffer.SourceAdresse[pos + i] = tmp[i];
                    }



                    break;

            case AdrEncoding.UDP:
				//ipv4 4 à 17
                    buf = Adresse.Split(Convert.ToChar("."));
                    tmp = new byte[4];
                    for (int i = 0; i <= (buf.Count() - 1); i++)
                    {
                        tmp[i] = Convert.ToByte(buf[i]);
                    }


                    for (int i=0;i<=3;i++)
                    {
                        this.Buffer.SourceAdresse[pos+i]=tmp[i];
                    }
                    // The port follows the four IPv4 bytes, in bytes 6-7, big-endian as on the
                    // destination side.
                    pos = pos + 4;

                    tmp = BitConverter.GetBytes(Port);
                    if (BitConverter.IsLittleEndian)
                    {
                        Array.Reverse(tmp);
                    }
                    for (int i=0;i<=tmp.Count()-1;i++)
                    {
                        this.Buffer.SourceAdresse[pos+i]=tmp[i];
                    }

				break;
		   }
        }


        /// <summary>
        /// méthode pour definir le sequence number
        /// </summary>
        /// <param name="Sequence"></param>
        public void setSequenceNumber(UInt16 Sequence)
        {
            this.Buffer.SequenceNumber = Sequence;
        }

        /// <summary>
        /// méthode pour mettre le type
        /// </summary>
        /// <param name="Type"></param>
        public void setType(UInt16 Type)
        {
            // Stored as given and written big-endian by GetBytes; UDAP_TYPE_HOMEPLUG and
            // UDAP_TYPE_UCP are the type values this class defines.
            this.Buffer.Type = Type;
        }


        /// <summary>
        /// méthode qui permet d'obtenir tableau de bytes de l'Udap
        /// </summary>
        /// <returns></returns>
        public byte[] GetBytes()
        {

            byte[] buffer,shortByte;

            int pos=0;
            // Both arrays are always 8 bytes, so the result is 20 bytes: destination at 0-7,
            // source at 8-15, sequence at 16-17 and type at 18-19, the same offsets SetBytes
            // reads.
            buffer = new byte[this.Buffer.DestinationAdresse.Count() + this.Buffer.SourceAdresse.Count() + 4];

            for (int i = 0; i <= Buffer.DestinationAdresse.Count()-1; i++)
            {
                buffer[pos] = Buffer.DestinationAdresse[i];
                pos++;
            }

            for (int i = 0; i <= Buffer.SourceAdresse.Count() - 1; i++)
            {
                buffer[pos] = Buffer.SourceAdresse[i];
                pos++;
            }

            // Written big-endian, so sequence 1 becomes 00 01.
            shortByte = BitConverter.GetBytes(Buffer.SequenceNumber);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(shortByte);
            }
            for (int j= 0; j <= shortByte.Count()-1;j++)
            {
                buffer[pos] = shortByte[j];
                pos++;
            }


            shortByte = BitConverter.GetBytes(Buffer.Type);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(shortByte);
            }
            for (int j = 0; j <= shortByte.Count() - 1; j++)
            {
                buffer[pos] = shortByte[j];
                pos++;
            }


            return buffer;
        }

    }

}
