namespace Allanor.WaveManager.Communication.Services.OperationalService.DiscoveryServices.Local;

/// <summary>
/// Class allowing to parse UDAP TLV argument received from controllers
/// </summary>
public class UdapTlv {
    /// <summary>
    /// Code TLV C
    /// </summary>
    public byte Code { get; set; }

    /// <summary>
    /// Size byte array de valeur
    /// </summary>
    public byte Longueur { get; set; }

    /// <summary>
    /// Byte array de valeur
    /// </summary>
    public byte[] Data { get; set; } = new byte[1];

    /// <summary>
    /// Default constructor
    /// </summary>
    public UdapTlv() {
    }

    /// <summary>
    /// Constructor that defines values of the TLV C to init values from input parameters.
    /// </summary>
    public UdapTlv(byte Code, byte Longueur, byte[] Data) {
        // Code and Longueur are stored even when Data is rejected below, so Longueur can disagree
        // with Data.Length.
        this.Code = Code;
        this.Longueur = Longueur;
        // The value bytes are copied only when the array holds exactly Longueur bytes; on any
        // mismatch Data keeps its default single zero byte. A declared length of 0 with an empty
        // array yields an empty Data.
        if (Data.Length == Longueur) {
            this.Data = new byte[Longueur];
            // Copies element by element into a fresh array, so later changes to the caller's array
            // do not reach this TLV; for Longueur 4 the indexes run 0 to 3.
            for (int index = 0; index <= Longueur - 1; index++) {
                this.Data[index] = Data[index];
            }
        }
    }

    #region TLV Arguments code

    /// <summary>
    /// Argument code value of MAC address
    /// </summary>
    public const ushort ARGUMENT_MAC_ADDRESS = 1;

    /// <summary>
    /// Argument code value of device name
    /// </summary>
    public const ushort ARGUMENT_DEVICE_NAME = 2;

    /// <summary>
    /// Argument code value of device type name
    /// </summary>
    public const ushort ARGUMENT_DEVICE_TYPE_NAME = 3;

    /// <summary>
    /// Argument code value of DHCP mode
    /// </summary>
    public const ushort ARGUMENT_DHCP = 4;

    /// <summary>
    /// Argument code value of IP address
    /// </summary>
    public const ushort ARGUMENT_IP_ADDRESS = 5;

    /// <summary>
    /// Argument code value of network mask
    /// </summary>
    public const ushort ARGUMENT_SUBNET_MASK = 6;

    /// <summary>
    /// Argument code value of router
    /// </summary>
    public const ushort ARGUMENT_GATEWAY = 7;

    /// <summary>
    /// Argument code value of firmware version identification
    /// </summary>
    public const ushort ARGUMENT_FIRMWARE_ID = 8;

    /// <summary>
    /// Argument code value of controller type
    /// </summary>
    public const ushort ARGUMENT_PRODUCT_CODE = 9;

    /// <summary>
    /// Argument code value of progressive NDM standard
    /// </summary>
    public const ushort ARGUMENT_STANDARD_NDM = 10;

    /// <summary>
    /// Argument code value of error status
    /// </summary>
    public const ushort ARGUMENT_ERROR_CODE = 11;

    /// <summary>
    /// Argument code value of hash code
    /// </summary>
    public const ushort ARGUMENT_HASH_CODE = 12;

    /// <summary>
    /// Argument code value of username
    /// </summary>
    public const ushort ARGUMENT_USERNAME = 13;

    /// <summary>
    /// Argument code value of password
    /// </summary>
    public const ushort ARGUMENT_PASSWORD = 14;

    /// <summary>
    /// Argument code value of iden product
    /// </summary>
    public const ushort ARGUMENT_IDEN_PRODUCT = 15;

    /// <summary>
    /// Argument code value of password length
    /// </summary>
    public const ushort PASSWORD_LENGTH = 16;

    /// <summary>
    /// Argument code value of role
    /// </summary>
    public const ushort ARGUMENT_ROLE = 17;

    /// <summary>
    /// Argument code value of fleet
    /// </summary>
    public const ushort ARGUMENT_FLEET = 18;

    /// <summary>
    /// Argument code value of IPv6 address
    /// </summary>
    public const ushort ARGUMENT_IPV6_ADDRESS = 28;

    /// <summary>
    /// Argument code value of IPv6 mode
    /// </summary>
    public const ushort ARGUMENT_IPV6_MODE = 44;

    /// <summary>
    /// Argument code value of IPv6 prefix
    /// </summary>
    public const ushort ARGUMENT_IPV6_PREFIXE = 60;

    /// <summary>
    /// Argument code value of the serial number
    /// </summary>
    public const ushort ARGUMENT_SERIAL_NUMBER = 76;
    #endregion
}
