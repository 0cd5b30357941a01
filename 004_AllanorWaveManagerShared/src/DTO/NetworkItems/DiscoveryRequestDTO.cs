namespace Allanor.WaveManager.Shared.DTO.NetworkItems;

using Allanor.WaveManager.Shared.Enums;

/// <summary>
/// Class that defines the discovery request.
/// </summary>
public class DiscoveryRequestDTO
{
    /// <summary>
    /// Get/set the discovery mode. 
    /// </summary>
    public EDiscoveryMode DiscoveryMode { get; set; }

    /// <summary>
    /// Get/set the begining IP adress.
    /// </summary>
    public string StartIPAddress { get; set; }

    /// <summary>
    /// Get/set the ending IP adress.
    /// </summary>
    public string EndIPAddress { get; set; }
}
