/*
 * Builds and parses the 20-byte UDAP header: an 8-byte destination address, an 8-byte source
 * address, a 16-bit sequence number and a 16-bit type. The typed setters encode a broadcast flag,
 * an address-type code, an IPv4 address with a port, or a MAC or raw address into the private
 * buffer. GetBytes serialises that buffer, and SetBytes fills it from received bytes. SetBytes
 * then decodes the addresses into the string properties, using the type codes to choose between
 * the IP and MAC readers. Multi-byte numbers go on the wire big-endian in both directions.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;

namespace Allanor.WaveManager.Server.Services.Jobs.Tools.Udap
{
    public class UdapDatagram
    {
        /// <summary>
        /// Codes stored in the address-type slot. The destination keeps the code in one byte (byte
        /// 1), while the source keeps it in two big-endian bytes (bytes 0-1).
        /// </summary>
        public enum AdrEncoding : int
        {
            RAW = 0x0000,
            Ethernet = 0x0001,
            UDP = 0x0002
        }

        public const ushort UDAP_DEFAULT_PORT = 17784;
        public const ushort UDAP_TYPE_HOMEPLUG = 0x887B;
        public const ushort UDAP_TYPE_UCP = 0xc001;

        /// <summary>
        /// Wire form of the header. Both arrays are 8 bytes from construction on, so GetBytes
        /// always yields 8 + 8 + 2 + 2 = 20 bytes.
        /// </summary>
        private UdapStruct Buffer;
        private struct UdapStruct
        {
            public Byte[] DestinationAdresse;
            public Byte[] SourceAdresse;
            public ushort SequenceNumber;
            public ushort Type;
        }

        /// <summary>
        /// Only the typed setDestinationAddress assigns this; SetBytes does not change it.
        /// </summary>
        public bool BroadcastFlag
        {
            get;
            set;
        }

        /// <summary>
        /// These string properties are outputs of SetBytes; assigning them does not change the
        /// bytes that GetBytes produces.
        /// </summary>
        public string AdresseSource
        {
            get;
            set;
        }

        public string AdresseDestination
        {
            get;
            set;
        }

        public string MACAdresseDestination
        {
            get;
            set;
        }

        public string MACAdresseSource
        {
            get;
            set;
        }

        /// <summary>
        /// Raw type codes from the last SetBytes call, kept even when they match no AdrEncoding
        /// value.
        /// </summary>
        public int TypeSource
        {
            get;
            set;
        }

        public int TypeDestination
        {
            get;
            set;
        }

        /// <summary>
        /// A fresh instance serialises to 20 zero bytes: no broadcast, RAW type, sequence 0 and
        /// type 0.
        /// </summary>
        public UdapDatagram()
        {
            BroadcastFlag = false;
            AdresseSource = "";
            AdresseDestination = "";
            MACAdresseDestination = "";
            MACAdresseSource = "";
            this.Buffer.DestinationAdresse = new Byte[8];
            this.Buffer.SourceAdresse = new Byte[8];
            return;
        }

        /// <summary>
        /// Parses a header of at least 20 bytes; shorter input throws from Array.Copy or
        /// BitConverter. Sequence number and type are read big-endian, like the address type
        /// codes.
        /// </summary>
        public void SetBytes(Byte[] Buf)
        {
            int i = 0;
            Byte[] tabByte = new Byte[2];
            // Fresh arrays mean nothing from an earlier header survives. The layout read below is
            // destination 0-7, source 8-15, sequence 16-17 and type 18-19.
            this.Buffer.DestinationAdresse = new Byte[8];
            this.Buffer.SourceAdresse = new Byte[8];
            Array.Copy(Buf, 0, this.Buffer.DestinationAdresse, 0, this.Buffer.DestinationAdresse.Count());
            i = this.Buffer.DestinationAdresse.Count();
            Array.Copy(Buf, i, this.Buffer.SourceAdresse, 0, this.Buffer.SourceAdresse.Count());
            i = i + this.Buffer.SourceAdresse.Count();
            // Big-endian: bytes 0x12 0x34 give sequence 0x1234.
            this.Buffer.SequenceNumber = (ushort)((Buf[i] << 8) | Buf[i + 1]);
            i = i + 2;
            this.Buffer.Type = (ushort)((Buf[i] << 8) | Buf[i + 1]);
            // In the destination, byte 0 is the broadcast flag and byte 1 the address type.
            TypeDestination = this.Buffer.DestinationAdresse[1];
            // Only UDP and Ethernet fill a string; RAW or an unknown code leaves the destination
            // strings at their previous values.
            switch ((AdrEncoding)TypeDestination)
            {
                case AdrEncoding.UDP:
                    AdresseDestination = this.getDestinationAddress();
                    break;

                case AdrEncoding.Ethernet:
                    MACAdresseDestination = this.getDestinationMACAddress();
                    break;
            }
            // The source address type is its first two bytes taken big-endian, e.g. 00 02 gives 2 (UDP).
            tabByte[0] = this.Buffer.SourceAdresse[0];
            tabByte[1] = this.Buffer.SourceAdresse[1];
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(tabByte);
            }
            TypeSource = BitConverter.ToUInt16(tabByte, 0);
            switch ((AdrEncoding)TypeSource)
            {
                case AdrEncoding.UDP:
                    AdresseSource = this.getSourceAddress();
                    break;

                case AdrEncoding.Ethernet:
                    MACAdresseSource = this.getSourceMACAddress();
                    break;
            }
        }

        public String getDestinationAddress()
        {
            Byte[] buffer = new Byte[4];
            buffer[0] = this.Buffer.DestinationAdresse[2];
            buffer[1] = this.Buffer.DestinationAdresse[3];
            buffer[2] = this.Buffer.DestinationAdresse[4];
            buffer[3] = this.Buffer.DestinationAdresse[5];
            IPAddress ip = new IPAddress(buffer);
            return ip.ToString();
        }

        public String getSourceAddress()
        {
            Byte[] buffer = new Byte[4];
            buffer[0] = this.Buffer.SourceAdresse[2];
            buffer[1] = this.Buffer.SourceAdresse[3];
            buffer[2] = this.Buffer.SourceAdresse[4];
            buffer[3] = this.Buffer.SourceAdresse[5];
            IPAddress ip = new IPAddress(buffer);
            return ip.ToString();
        }

        /// <summary>
        /// Formats bytes 2-7 as uppercase two-digit hex joined by colons, e.g. "0A:0B:0C:0D:0E:0F",
        /// with no trailing colon.
        /// </summary>
        public String getSourceMACAddress()
        {
            StringBuilder builder = new StringBuilder();
            string bufferStr;
            for (int i = 2; i <= 7; i++)
            {
                bufferStr = this.Buffer.SourceAdresse[i].ToString("X02");
                builder.Append(bufferStr);
                if (i != 7)
                {
                    builder.Append(":");
                }
            }
            return builder.ToString();
        }

        public String getDestinationMACAddress()
        {
            StringBuilder builder = new StringBuilder();
            string bufferStr;
            for (int i = 2; i <= 7; i++)
            {
                bufferStr = this.Buffer.DestinationAdresse[i].ToString("X02");
                builder.Append(bufferStr);
                if (i != 7)
                {
                    builder.Append(":");
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Copies the first 8 bytes verbatim, including the flag and type bytes. An array shorter
        /// than 8 throws partway, after some bytes are already written.
        /// </summary>
        public void setDestinationAddress(Byte[] Addresse)
        {
            for (int i = 0; i <= 7; i++)
            {
                this.Buffer.DestinationAdresse[i] = Addresse[i];
            }
            return;
        }

        /// <summary>
        /// Writes byte 0 as 1 or 0 for the broadcast flag and byte 1 as the type code, then encodes
        /// the address into bytes 2-7 according to the type.
        /// </summary>
        public void setDestinationAddress(AdrEncoding TypeAddr, String Adresse, ushort Port, Boolean Broadcast)
        {
            Byte[] buffer;
            String[] tabAdresse;
            long longValue;
            int i = 0;
            BroadcastFlag = Broadcast;
            if (BroadcastFlag)
            {
                this.Buffer.DestinationAdresse[i] = 0x01;
            }
            else
            {
                this.Buffer.DestinationAdresse[i] = 0x00;
            }
            i++;
            this.Buffer.DestinationAdresse[i] = Convert.ToByte(TypeAddr);
            i++;
            switch (TypeAddr)
            {
                // Up to six dot-separated decimal values, each 0-255. Missing parts and an empty
                // string leave zeros. More than six parts index past the 6-byte buffer and throw.
                case AdrEncoding.RAW:
                    buffer = new Byte[6];
                    if (Adresse != "")
                    {
                        tabAdresse = Adresse.Split(Convert.ToChar("."));
                        for (int j = 0; j <= tabAdresse.Count() - 1; j++)
                        {
                            buffer[j] = Convert.ToByte(tabAdresse[j]);
                        }
                    }
                    // An empty address leaves bytes 2-7 as 0.
                    for (int j = 0; j <= 5; j++)
                    {
                        this.Buffer.DestinationAdresse[i + j] = buffer[j];
                    }
                    break;

                // Separators ':', '-' and spaces are stripped and the rest is read as one hex
                // number. For example, "0A-0B-0C-0D-0E-0F" becomes 0x0A0B0C0D0E0F, whose
                // big-endian 8 bytes are 00 00 0A 0B 0C 0D 0E 0F. The last six of these become
                // bytes 2-7.
                case AdrEncoding.Ethernet:
                    buffer = new Byte[8];
                    String chaine="";
                    chaine = Adresse.Replace(":", "");
                    chaine = chaine.Replace("-", "");
                    chaine = chaine.Replace(" ", "");
                    if (chaine != "")
                    {
                        // Parsed with the current culture's number format; non-hex characters
                        // throw FormatException.
                        longValue = long.Parse(chaine, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.CurrentCulture.NumberFormat);
                        buffer = BitConverter.GetBytes(longValue);
                        if (BitConverter.IsLittleEndian)
                        {
                            Array.Reverse(buffer);
                        }
                    }
                    for (int j = 0; j <= 5; j++)
                    {
                        this.Buffer.DestinationAdresse[i + j] = buffer[j + 2];
                    }
                    break;

                case AdrEncoding.UDP:
                    buffer = new Byte[4];
                    if (Adresse != "")
                    {
                        tabAdresse = Adresse.Split(Convert.ToChar("."));
                        for (int j = 0; j <= tabAdresse.Count() - 1; j++)
                        {
                            buffer[j] = Convert.ToByte(tabAdresse[j]);
                        }
                    }
                    for (int j = 0; j <= 3; j++)
                    {
                        // i is advanced in this loop so that the port copy below starts at byte 6.
                        this.Buffer.DestinationAdresse[i] = buffer[j];
                        i++;
                    }
                    buffer = BitConverter.GetBytes(Port);
                    if (BitConverter.IsLittleEndian)
                    {
                        Array.Reverse(buffer);
                    }
                    for (int j = 0; j <= buffer.Count() - 1; j++)
                    {
                        this.Buffer.DestinationAdresse[i + j] = buffer[j];
                    }
                    break;
            }
            return;
        }

        public void setSourceAddress(Byte[] Addresse)
        {
            for (int i = 0; i <= 7; i++)
            {
                this.Buffer.SourceAdresse[i] = Addresse[i];
            }
            return;
        }

        /// <summary>
        /// The source type takes two big-endian bytes, e.g. UDP becomes 00 02, so the address
        /// starts at byte 2, as in the destination.
        /// </summary>
        public void setSourceAddress(AdrEncoding TypeAddr, String Adresse, ushort Port)
        {
            Byte[] buffer;
            int i = 0;
            String[] tabAdresse;
            ushort tmp = Convert.ToUInt16(TypeAddr);
            buffer = BitConverter.GetBytes(tmp);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(buffer);
            }
            for (int j = 0; j <= buffer.Count() - 1; j++)
            {
                this.Buffer.SourceAdresse[i + j] = buffer[j];
            }
            i += buffer.Count();
            switch (TypeAddr)
            {
                case AdrEncoding.RAW:
                    // Unlike the destination setter, this has no branch for an empty string; every
                    // part goes through Convert.ToByte.
                    tabAdresse = Adresse.Split(Convert.ToChar("."));
                    buffer = new Byte[6];
                    for (int j = 0; j <= tabAdresse.Count() - 1; j++)
                    {
                        buffer[j] = Convert.ToByte(tabAdresse[j]);
                    }
                    for (int j = 0; j <= 5; j++)
                    {
                        this.Buffer.SourceAdresse[i + j] = buffer[j];
                    }
                    break;

                case AdrEncoding.Ethernet:
                    // Splits only on ':' and parses each part as hex, so "0A:0B:0C:0D:0E:0F" gives
                    // bytes 0A to 0F. Dashes and spaces are not stripped here.
                    tabAdresse = Adresse.Split(Convert.ToChar(":"));
                    buffer = new Byte[6];
                    for (int j = 0; j <= tabAdresse.Count() - 1; j++)
                    {
                        buffer[j] = Convert.ToByte(tabAdresse[j], 16);
                    }
                    for (int j = 0; j <= 5; j++)
                    {
                        this.Buffer.SourceAdresse[i + j] = buffer[j];
                    }
                    break;

                case AdrEncoding.UDP:
                    tabAdresse = Adresse.Split(Convert.ToChar("."));
                    buffer = new Byte[4];
                    for (int j = 0; j <= tabAdresse.Count() - 1; j++)
                    {
                        buffer[j] = Convert.ToByte(tabAdresse[j]);
                    }
                    for (int j = 0; j <= 3; j++)
                    {
                        this.Buffer.SourceAdresse[i + j] = buffer[j];
                    }
                    // Skips the four IPv4 bytes so the big-endian port lands in bytes 6-7.
                    i += 4;
                    buffer = BitConverter.GetBytes(Port);
                    if (BitConverter.IsLittleEndian)
                    {
                        Array.Reverse(buffer);
                    }
                    for (int j = 0; j <= buffer.Count() - 1; j++)
                    {
                        this.Buffer.SourceAdresse[i + j] = buffer[j];
                    }
                    break;
            }
            return;
        }

        /// <summary>
        /// Stored as given and written big-endian by GetBytes.
        /// </summary>
        public void setSequenceNumber(ushort Sequence)
        {
            this.Buffer.SequenceNumber = Sequence;
            return;
        }

        public void setType(ushort Type)
        {
            this.Buffer.Type = Type;
            return;
        }

        /// <summary>
        /// Concatenates destination, source, sequence and type into a new array; later changes to
        /// the datagram do not affect a returned array.
        /// </summary>
        public Byte[] GetBytes()
        {
            Byte[] buffer, buffer2;
            int taille;
            int i = 0;
            // 8 + 8 + 2 + 2 = 20 bytes, the header size that SetBytes expects.
            taille = this.Buffer.DestinationAdresse.Count() + this.Buffer.SourceAdresse.Count() + 4;
            buffer = new Byte[taille];
            for (int j = 0; j <= this.Buffer.DestinationAdresse.Count() - 1; j++)
            {
                buffer[i] = this.Buffer.DestinationAdresse[j];
                i++;
            }
            for (int j = 0; j <= this.Buffer.SourceAdresse.Count() - 1; j++)
            {
                buffer[i] = this.Buffer.SourceAdresse[j];
                i++;
            }
            // Written big-endian here, matching the byte order SetBytes reads.
            buffer2 = BitConverter.GetBytes(this.Buffer.SequenceNumber);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(buffer2);
            }
            for (int j = 0; j <= buffer2.Count() - 1; j++)
            {
                buffer[i] = buffer2[j];
                i++;
            }
            buffer2 = BitConverter.GetBytes(this.Buffer.Type);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(buffer2);
            }
            for (int j = 0; j <= buffer2.Count() - 1; j++)
            {
                buffer[i] = buffer2[j];
                i++;
            }
            return buffer;
        }
    }
}
