namespace Allanor.WaveManager.Shared.DTO.NetworkItems;

using Allanor.WaveManager.Shared.Enums;

/// <summary>
/// Represents a mesh state.
/// </summary>
public class MeshLinkStatusDTO
{
    /// <summary>
    /// Get/set the product ID.
    /// </summary>
    public string ProductId { get; set; }

    /// <summary>
    /// Get/set the related wireless interface name.
    /// </summary>
    public string WirelessInterfaceName { get; set; }

    /// <summary>
    /// Get/set the mesh identifier. 
    /// </summary>
    public string MeshId { get; set; }

    /// <summary>
    /// Get/set the path metric.
    /// </summary>
    public int Metric { get; set; }

    /// <summary>
    /// Get/set the path discovery timeout value (in ms).
    /// </summary>
    public int DiscoveryTimeout { get; set; }

    /// <summary>
    /// Get/set the number of attempts at sending a path request message before declaring a path broken.
    /// </summary>
    public int DiscoveryRetries { get; set; }

    /// <summary>
    /// Get/set the mesh link's state.
    /// </summary>
    public EMeshState State { get; set; }

    /// <summary>
    /// Get/set the mesh's destination MAC address.
    /// </summary>
    public string DestinationMacAddress { get; set; }

    /// <summary>
    /// Get/set the mesh's next hop MAC address.
    /// </summary>
    public string NextHopMacAddress { get; set; }

    /// <summary>
    /// Constructor.
    /// </summary>
    public MeshLinkStatusDTO()
    {
        // The strings start empty rather than null, so a status built without data serialises
        // without nulls.
        ProductId = string.Empty;

        WirelessInterfaceName = string.Empty;

        MeshId = string.Empty;

        Metric = 0;

        DiscoveryTimeout = 0;

        DiscoveryRetries = 0;

        // None marks a link whose state has not been reported. The numeric values start at 0.
        State = EMeshState.None;

        DestinationMacAddress = string.Empty;

        NextHopMacAddress = string.Empty;
    }
}
