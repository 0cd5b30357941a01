namespace Allanor.WaveManager.Shared.DTO.NetworkItems;

using Allanor.WaveManager.Shared.DTO.Status;
using Allanor.WaveManager.Shared.Enums;

/// <summary>
/// This class defines a network element. Network elements are running interfaces on a product.
/// </summary>
public class ElementDTO
{
    /// <summary>
    /// Get/set the unique id.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Get/set the related product's unique id.
    /// </summary>
    public string ProductId { get; set; }

    /// <summary>
    /// Get/set the network element's name.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Get/set the element's type.
    /// </summary>
    public EElementType Type { get; set; }

    /// <summary>
    /// Get/set the current state of the element (enabled/disabled).
    /// </summary>
    public EState State { get; set; }

    /// <summary>
    /// Get/set the network element's label.
    /// </summary>
    public string Label { get; set; }

    /// <summary>
    /// Get/set the MAC address
    /// </summary>
    public string MacAddress { get; set; }

    /// <summary>
    /// Get/set the MTU (Maximum Transfer Unit) in octets
    /// </summary>
    public int? MTU_O { get; set; }

    /// <summary>
    /// Get/set the current bandwidth status for this interface.
    /// </summary>
    public BandwidthItemStatusDTO CurrentBandwidthStatus { get; set; }
}
