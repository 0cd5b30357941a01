namespace Allanor.WaveManager.Shared.DTO.NetworkItems;

using Allanor.WaveManager.Shared.DTO.Status;
using Allanor.WaveManager.Shared.Enums;

/// <summary>
/// This class defines a network interface description on a device connected to a product.
/// </summary>
public class NetworkInterfaceDTO
{
    /// <summary>
    /// Get/set the unique id.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Get/set the interface name.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Get/set the label.
    /// </summary>
    public string Label { get; set; }

    /// <summary>
    /// Get/set the state.
    /// </summary>
    public EState State { get; set; }

    /// <summary>
    /// Get/set the IP V4 address configuration mode.
    /// </summary>
    public EIPv4Mode IPv4Mode { get; set; }

    /// <summary>
    /// Get/set the IP V6 address configuration mode.
    /// </summary>
    public EIPv6Mode IPv6Mode { get; set; }

    /// <summary>
    /// Get/set the current status of this interface.
    /// </summary>
    public NetworkInterfaceStatusDTO CurrentStatus { get; set; }

    /// <summary>
    /// Get/set the interfaces associated names.
    /// </summary>
    public List<string> AssociatedInterfaceNames { get; set; }

    /// <summary>
    /// Get/set the related product id.
    /// </summary>
    public string ProductId { get; set; }
}
