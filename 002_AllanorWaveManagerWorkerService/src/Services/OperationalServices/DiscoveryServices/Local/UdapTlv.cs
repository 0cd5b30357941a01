/*
 * Models one type-length-value element read during local device discovery: a one-byte code, a
 * one-byte length and the data bytes. It also holds constants that name the argument codes
 * exchanged between the discovery service and the devices.
 */
namespace Allanor.WaveManager.WorkerService.Services.OperationalServices.DiscoveryServices.Local
{
    //Classe utilisé pour charger tout les paramettres des équipements pendant le discover
    public class UdapTlv
    {
        public byte Code { get; set; }
        public byte Longueur { get; set; }
        /// <summary>
        /// The default is a one-byte array, not an empty one, so Data is never null after
        /// construction.
        /// </summary>
        public byte[] Data { get; set; } = new byte[1];

        public UdapTlv()
        {
        }

        public UdapTlv(byte Code, byte Longueur, byte[] Data)
        {
            this.Code = Code;
            this.Longueur = Longueur;
            // Data is copied only when the array length equals Longueur. Otherwise Code and
            // Longueur are still set, but Data keeps its one-byte default, so Longueur and
            // Data.Length can then disagree.
            if (Data.Length == Longueur)
            {
                this.Data = new byte[Longueur];
                // Copying element by element keeps this instance independent of later changes to
                // the caller's array.
                for (int i = 0; i <= Longueur - 1; i++)
                    this.Data[i] = Data[i];
            }
        }

        //Constantes utilisées pour l'echange de message entre le discovery service et les équipements
        public const UInt16 ARGUMENT_MAC_ADDRESS = 0X01;
        public const UInt16 ARGUMENT_DEVICE_NAME = 0X02;
        public const UInt16 ARGUMENT_DEVICE_TYPE_NAME = 0X03;
        public const UInt16 ARGUMENT_DHCP = 0X04;
        public const UInt16 ARGUMENT_IP_ADDRESS = 0X05;
        public const UInt16 ARGUMENT_SUBNET_MASK = 0X06;
        public const UInt16 ARGUMENT_GATEWAY = 0X07;
        public const UInt16 ARGUMENT_FIRMWARE_ID = 0X08;
        public const UInt16 ARGUMENT_PRODUCT_CODE = 0X09;
        public const UInt16 ARGUMENT_STANDARD_NDM = 0X0A;
        public const UInt16 ARGUMENT_ERROR_CODE = 0x0B;
        public const UInt16 ARGUMENT_HASH_CODE = 0x0C;
        public const UInt16 ARGUMENT_USERNAME = 0X0D;
        public const UInt16 ARGUMENT_PASSWORD = 0X0E;
        public const UInt16 ARGUMENT_IDEN_PRODUCT = 0X0F;
        /// <summary>
        /// This is a byte length of 16, not an argument code, although it sits among the codes.
        /// </summary>
        public const UInt16 PASSWORD_LENGTH = 16;
        public const UInt16 ARGUMENT_ROLE = 0X11;
        public const UInt16 ARGUMENT_FLEET = 0x12;
        public const UInt16 ARGUMENT_IPV6_ADDRESS = 0x1c;
        public const UInt16 ARGUMENT_IPV6_MODE = 0X2c;
        public const UInt16 ARGUMENT_IPV6_PREFIXE = 0x3c;
        public const UInt16 ARGUMENT_SERIAL_NUMBER = 0x4c;
    }
}
