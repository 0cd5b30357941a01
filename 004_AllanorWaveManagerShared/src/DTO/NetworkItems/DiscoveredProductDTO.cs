namespace Allanor.WaveManager.Shared.DTO.NetworkItems;

using Allanor.WaveManager.Shared.Enums;

/// <summary>
/// Class that defines a discovered product.
/// </summary>
public class DiscoveredProductDTO
{
    /// <summary>
    /// Get/set the unique id.
    /// </summary>
    public string Id { get; set; }

    /// <summary>
    /// Get/set the code.
    /// </summary>
    public int Code { get; set; }

    /// <summary>
    /// Get/set the serial number.
    /// </summary>
    public string SerialNumber { get; set; }

    /// <summary>
    /// Get/set the IP address.
    /// </summary>
    public string IPAddress { get; set; }

    /// <summary>
    /// Get/set the firmware's id.
    /// </summary>
    public string FirmwareId { get; set; }

    /// <summary>
    /// Get/set the firmware's name
    /// </summary>
    public string FirmwareName { get; set; }

    /// <summary>
    /// Get/set the firmware's version
    /// </summary>
    public string FirmwareVersion { get; set; }

    /// <summary>
    /// Get/set the firmware's extension
    /// </summary>
    public string FirmwareExtension { get; set; }

    /// <summary>
    /// Get the listening interface's IP address.
    /// </summary>
    public string ListeningInterfaceIPAddress { get; set; }

    /// <summary>
    /// Get the listening interface's name.
    /// </summary>
    public string ListeningInterfaceName { get; set; }

    /// <summary>
    /// Get the broker port.
    /// </summary>
    public int BrokerPort { get; set; }

    /// <summary>
    /// Get the file transfer port.
    /// </summary>
    public int FileTransferPort { get; set; }

    /// <summary>
    /// Get/set the MAC address.
    /// </summary>
    public string MACAddress { get; set; }

    /// <summary>
    /// Get/séet the description.
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// Get/set the IP gateway.
    /// </summary>
    public string IPGateway { get; set; }

    /// <summary>
    /// Get/set the IP mask.
    /// </summary>
    public string IPMask { get; set; }

    /// <summary>
    /// Get a boolean true if DHCP is enabled.
    /// </summary>
    public bool IsDhcpEnabled { get; set; }

    /// <summary>
    /// Get/set the current <see cref="EDiscoveredProductStatus"/>.
    /// </summary>
    public EDiscoveredProductStatus Status { get; set; }
}
