namespace Allanor.WaveManager.Shared.DTO.Updates.RequestDatas;

/// <summary>
/// Class defining a local IP address update request item.
/// </summary>
public class LocalIPAddressUpdateRequestDTO
{
    /// <summary>
    /// Unique identifier for the item.
    /// </summary>
    public string? Id { get; set; }
    /// <summary>
    /// Code representing the item.
    /// </summary>
    public int Code { get; set; }
    /// <summary>
    /// IP address of the item.
    /// </summary>
    public required string IPAddress { get; set; }
    /// <summary>
    /// IP address of the listening interface.
    /// </summary>
    public string ListeningInterfaceIPAddress { get; set; }
    /// <summary>
    /// Name of the listening interface.
    /// </summary>
    public string ListeningInterfaceName { get; set; }
    /// <summary>
    /// MAC address of the item.
    /// </summary>
    public required string MACAddress { get; set; }
}
